/*
 * Extends the generic contract for patient files with a lookup of one file's URL, which also takes
 * the current HTTP request, and with a filtered search over patient files.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusModel.PatientSection;
using Microsoft.AspNetCore.Http;

namespace DoctorService.PatientSection
{
    public interface IPatientFileService : IBaseBusinessService<PatientFile, PatientFileViewModel>
    {
        Task<string> GetURLByPatientFileID(int patientFileID, HttpRequest request, int clinicId, string clinicUserId);

        Task<SearchResponseViewModel> Search(PatientFileSearchModel model, int clinicId, string clinicUserId);
    }
}
