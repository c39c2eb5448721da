/*
 * Runs a booking search on behalf of a doctor. It first stretches the requested date range to
 * whole days, then resolves the doctor from the caller's user id, and passes the rest to the
 * shared booking helper. Any exception is logged together with the search model and becomes a null
 * result.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCommonHelper.BookingSection;
using HealthyPlusCore.Helpers;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.BookingSection;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace DoctorService.BookingSection
{
    public class BookingService : BaseService, IBookingService
    {
        private IBookingCommonHelper bookingCommonHelper;
        public BookingService(HealthyPlusContext context, IExternalApiLoggingService externalLogService, IMapper mapper, IBookingCommonHelper bookingCommonHelper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(context, externalLogService, mapper, errorLogger, httpContextAccessor)
        {
            this.bookingCommonHelper = bookingCommonHelper;
        }

        public async Task<SearchResponseViewModel> Search(BookingSearchModel model, int clinicId, string doctorUserId)
        {
            try
            {
                // DateFrom is set to 00:00:00 and DateTo to 23:59:59, so a range of one day, such
                // as from 5 to 5, still matches a booking at any hour of that day.
                model.DateFrom =  DateTimeHelper.ChangeTime(model.DateFrom, 0, 0, 0, 0);
                model.DateTo =  DateTimeHelper.ChangeTime(model.DateTo, 23, 59, 59, 0);

                // This replaces any DoctorId the caller put in the model with the one resolved
                // from doctorUserId.
                model.DoctorId = await GetDoctorId(doctorUserId);

                return await bookingCommonHelper.Search(model, clinicId, false, false, null);
            }
            catch (Exception ex)
            {
                await base.LogError(ex, model);
                return null;
            }
        }
    }
}
