/*
 * Lists a clinic's bookings one page at a time, with optional filters for branch, doctor, patient,
 * status and date range, and the choice of oldest or newest first.
 */
using Chronicle.Services;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.BookingSection;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCommonHelper.BookingSection
{
    public class BookingCommonHelper : BaseCommonHelper, IBookingCommonHelper
    {
        public BookingCommonHelper(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(context, externalLogService, errorLogger, httpContextAccessor)
        {
        }

        /// <summary>
        /// Each null filter is skipped. DateFrom and DateTo are inclusive and compared exactly as
        /// given, without being moved to the start or end of a day.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(BookingSearchModel model, int clinicId, bool showPatientMobile, bool ascending, int? clinicBranchId)
        {
            var query = db.Bookings.AsNoTracking().Where(s => s.ClinicId == clinicId
                && (clinicBranchId == null || s.ClinicBranchId == clinicBranchId)
                && (model.DoctorId == null || s.DoctorId == model.DoctorId)
                && (model.PatientId == null || s.PatientId == model.PatientId)
                && (model.BookingStatusId == null || s.BookingStatusId == model.BookingStatusId)
                && (model.DateFrom == null || s.Date >= model.DateFrom)
                && (model.DateTo == null || s.Date <= model.DateTo));
            // ThenBy on BookingId gives bookings with the same date a fixed order, so pages
            // neither repeat nor skip rows.
            var ordered = ascending ? query.OrderBy(s => s.Date) : query.OrderByDescending(s => s.Date);
            // Total counts every match before Skip and Take. With 45 matches, Skip 40 and Take 20,
            // the page holds 5 rows and Total is 45. BookingStatus is null for a booking that has
            // none.
            return new SearchResponseViewModel
            {
                Total = await query.CountAsync(),
                Data = await ordered.ThenBy(s => s.BookingId)
                    .Select(s => new
                    {
                        s.BookingId,
                        s.Code,
                        s.Date,
                        s.Notes,
                        s.ClinicBranchId,
                        Patient = new { s.PatientId, s.Patient.Code, s.Patient.FullName, Mobile = showPatientMobile ? s.Patient.Mobile : null },
                        Doctor = new { s.DoctorId, s.Doctor.Name },
                        BookingStatus = s.BookingStatus == null ? null : new { s.BookingStatusId, s.BookingStatus.Name }
                    })
                    .Skip(model.Skip).Take(model.Take).ToListAsync()
            };
        }
    }
}
