/*
 * Serves the doctor-side medical operation features: parsing clinical-note text through an AI
 * parser, searching operations through the common helper, suggesting earlier note texts while
 * typing, and checking whether a patient already has an operation of a given type. The suggestion
 * and previous-operation queries are limited to the given clinic, and the search passes the clinic
 * id on to the helper. Each method sends errors to LogError along with its input. Parsing then
 * rethrows, while the other methods return null to the caller.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.SystemSection;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.MedicalOperationSection
{
    public class MedicalOperationService : BaseService, IMedicalOperationService
    {
        IMedicalOperationCommonHelper medicalOperationCommonHelper;
        IClinicalNoteAiParser clinicalNoteAiParser;

        public MedicalOperationService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper, IMedicalOperationCommonHelper medicalOperationCommonHelper, IClinicalNoteAiParser clinicalNoteAiParser, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {
            this.medicalOperationCommonHelper = medicalOperationCommonHelper;
            this.clinicalNoteAiParser = clinicalNoteAiParser;
        }

        public async Task<ParseClinicalNoteResult> ParseClinicalNote(ParseClinicalNoteRequest model, int clinicId, string doctorUserId)
        {
            try
            {
                return await clinicalNoteAiParser.ParseAsync(model);
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                // Unlike the other methods, the exception is rethrown after logging, so the caller
                // sees the parse failure rather than a null result.
                throw;
            }
        }

        public async Task<SearchResponseViewModel?> Search(MedicalOperationSearchModel model, int clinicId, string doctorUserId)
        {
            try
            {
                return await medicalOperationCommonHelper.Search(model, clinicId, false);
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                // Any failure in the helper is logged with the search model and reported as a null
                // result, which the nullable return type allows.
                return null;
            }
        }

        public async Task<SearchResponseViewModel> SuggestByTerm(SuggestSearchModel model, int clinicId, string doctorUserId)
        {
            try
            {
                // Earlier notes of the clinic's operations, each text once, to offer while typing.
                // Lowercasing both sides makes the Contains match case-insensitive.
                var term = model.Term?.ToLower();
                // A null MedicalOperationTypeId matches every type, and a null or empty term skips
                // the text filter. With both unset, every distinct non-empty note of the clinic is
                // offered.
                var notes = db.MedicalOperations
                    .Where(s => s.ClinicId == clinicId
                        && (model.MedicalOperationTypeId == null || s.MedicalOperationTypeId == model.MedicalOperationTypeId)
                        && s.Notes != null && s.Notes != ""
                        && (string.IsNullOrEmpty(term) || s.Notes.ToLower().Contains(term)))
                    .Select(s => s.Notes)
                    .Distinct();
                // Count and page run as two separate queries on the same distinct set. Sorting by
                // text before Skip and Take keeps pages consistent: Skip 20 with Take 10 returns
                // the 21st to 30th note alphabetically, while Total counts them all.
                return new SearchResponseViewModel
                {
                    Total = await notes.CountAsync(),
                    Data = await notes.OrderBy(s => s).Skip(model.Skip).Take(model.Take).ToListAsync()
                };
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                return null;
            }
        }

        public async Task<object> CheckPreviousMedicalOperation(int type, int patientId, int clinicId, string doctorUserId)
        {
            try
            {
                // Only the first match is returned, as an anonymous object of id, patient, date
                // and notes, or null when the patient has no operation of that type in the clinic.
                // Without an OrderBy, the database decides which of several matches comes first.
                return await db.MedicalOperations
                    .Where(s => s.ClinicId == clinicId && s.PatientId == patientId && s.MedicalOperationTypeId == type)
                    .Select(s => new
                    {
                        s.MedicalOperationId,
                        s.PatientId,
                        s.OperationDate,
                        s.Notes
                    })
                    .FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                // The log payload is built from the type and patient id, since this method has no
                // request model to pass.
                await LogError(ex, new { type, patientId });
                return null;
            }
        }
    }
}
