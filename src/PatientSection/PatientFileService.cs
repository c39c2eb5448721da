/*
 * Serves a clinic's patient files through the generic base business service and adds two reads,
 * both limited to the caller's clinic. One builds a file's absolute web address from the current
 * request, and the other runs a filtered, paged search with the newest files first. Both catch any
 * exception, pass it to LogError with the input, and return null instead of throwing.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.PatientSection
{
    /// <summary>
    /// The clinic's patient files: the generic insert, read, edit and delete, their web address
    /// and a paged search.
    /// </summary>
    public class PatientFileService : BaseBusinessService<PatientFile, PatientFileViewModel>, IPatientFileService
    {
        public PatientFileService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {
        }

        public async Task<string> GetURLByPatientFileID(int patientFileID, HttpRequest request, int clinicId, string clinicUserId)
        {
            try
            {
                // A file of another clinic has no address, the same as a missing one.
                var file = await GetById(patientFileID, clinicId);
                if (file is null) return null;
                // Scheme, host and path base come first, then the stored path with its leading
                // slashes trimmed. So a path of '/files/7/scan.pdf' under path base '/api' ends in
                // '/api/files/7/scan.pdf' with no double slash, and a null Path leaves the address
                // ending in a slash.
                return $"{request.Scheme}://{request.Host}{request.PathBase}/{file.Path?.TrimStart('/')}";
            }
            catch (Exception ex)
            {
                await LogError(ex, patientFileID);
                return null;
            }
        }

        public async Task<SearchResponseViewModel> Search(PatientFileSearchModel model, int clinicId, string clinicUserId)
        {
            try
            {
                // Lowercasing both sides makes the name match case-insensitive.
                var name = model.Name?.ToLower();
                // A filter left null or empty is skipped, so the clinic id is the only condition
                // that always applies; the rows are read without tracking because they are only
                // mapped and returned.
                var query = dbSet.AsNoTracking().Where(s => s.ClinicId == clinicId
                    && (model.PatientId == null || s.PatientId == model.PatientId)
                    && (model.MedicalOperationId == null || s.MedicalOperationId == model.MedicalOperationId)
                    && (string.IsNullOrEmpty(name) || s.Name.ToLower().Contains(name)));
                // Total counts every match before paging, while Data holds only the Skip/Take
                // page; two matching files with Take 1 give Total 2 and one row.
                return new SearchResponseViewModel
                {
                    Total = await query.CountAsync(),
                    Data = Mapper.Map<List<PatientFileViewModel>>(await query.OrderByDescending(s => s.CreatedDate)
                        .Skip(model.Skip).Take(model.Take).ToListAsync())
                };
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                return null;
            }
        }
    }
}
