/*
 * Declares patient lookups: a term search, fetch by id, a summary, a general search, and a search
 * limited to patients who have operation records. Only PatientsHaveOperationRecords returns the
 * typed search response; the others return object.
 */
using System.Threading.Tasks;
using DoctorModel.PatientSection;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.PatientSection;

namespace DoctorService.PatientSection
{
    public interface IPatientService
    {
        Task<object> SearchByTerm(string term, string includeIds, int clinicId, string doctorUserId);

        Task<object> GetById(int patientId, int clinicId, string doctorUserId);

        Task<HealthyPlusCore.Models.SearchResponseViewModel> PatientsHaveOperationRecords(PatientOperationRecordSearchModel model, int clinicId, string doctorUserId);

        Task<object> PatientSummary(int patientId,int clinicId, string clinicUserId);

        Task<object> Search(PatientSearchModel model, int clinicId, string doctorUserId);

    }
}
