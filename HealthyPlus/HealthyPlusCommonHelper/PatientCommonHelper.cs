/*
 * Searches a clinic's patients and builds a short summary for one patient. Search normalizes the
 * typed name the same way names are stored in SearchName, then pages the result ordered by first
 * name. PatientSummary gathers the counts and latest dates of the patient's medical operations and
 * operation records in one query.
 */
using Chronicle.Services;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCommonHelper.PatientSection
{
    public class PatientCommonHelper : BaseCommonHelper, IPatientCommonHelper
    {
        public PatientCommonHelper(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(context, externalLogService, errorLogger, httpContextAccessor)
        {
        }

        /// <summary>
        /// The clinic's patients by name, mobile and code. The caller has no say over mobiles
        /// here, so they are matched but not shown.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(PatientSearchModel model, int clinicId)
        {
            // SearchName trims, collapses inner spaces and lowers the text, so "  Ab   CD "
            // becomes "ab cd" and matches the stored form. A null or all-blank name skips the name
            // filter.
            var name = SearchName(model.Name);
            // An empty Mobile is skipped, and patients with no mobile never match a given one;
            // Code must be equal.
            var query = db.Patients.AsNoTracking().Where(s => s.ClinicId == clinicId
                && (string.IsNullOrEmpty(name) || s.SearchName.Contains(name))
                && (string.IsNullOrEmpty(model.Mobile) || (!string.IsNullOrEmpty(s.Mobile) && s.Mobile.Contains(model.Mobile)))
                && (model.Code == null || s.Code == model.Code));
            // Total is counted before Skip and Take. PatientId breaks ties between equal first
            // names, so pages keep one order.
            return new SearchResponseViewModel
            {
                Total = await query.CountAsync(),
                Data = await query.OrderBy(s => s.FirstName).ThenBy(s => s.PatientId)
                    .Select(s => new
                    {
                        s.PatientId,
                        s.Code,
                        s.FullName,
                        s.GenderId,
                        s.Birthdate,
                        s.IdentityCardNumber,
                        s.Address
                    })
                    .Skip(model.Skip).Take(model.Take).ToListAsync()
            };
        }

        /// <summary>
        /// The Basic summary: the patient's code and name, and the count and latest date of its
        /// medical operations and of its operation records. Null when the patient is not the
        /// clinic's.
        /// </summary>
        public async Task<object> PatientSummary(PatientSummarySearchModel model, int clinicId)
        {
            // The counts and maxima are subqueries of this one query. Casting to DateTime? lets
            // Max give null for a patient with no operations or records, while the counts give 0.
            return await db.Patients.AsNoTracking().Where(s => s.PatientId == model.PatientId && s.ClinicId == clinicId)
                .Select(s => new
                {
                    s.PatientId,
                    s.Code,
                    s.FullName,
                    MedicalOperationCount = db.MedicalOperations.Count(m => m.ClinicId == clinicId && m.PatientId == s.PatientId),
                    LastMedicalOperationDate = db.MedicalOperations.Where(m => m.ClinicId == clinicId && m.PatientId == s.PatientId).Max(m => (DateTime?)m.OperationDate),
                    OperationRecordCount = db.OperationRecords.Count(o => o.ClinicId == clinicId && o.PatientId == s.PatientId),
                    LastOperationRecordDate = db.OperationRecords.Where(o => o.ClinicId == clinicId && o.PatientId == s.PatientId).Max(o => (DateTime?)o.OperationDate)
                })
                .FirstOrDefaultAsync();
        }
    }
}
