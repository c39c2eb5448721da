/*
 * Declares the medical operation queries: a check for an earlier operation of a given type for a
 * patient, term suggestions, a filtered search, and the parsing of a clinical note request into a
 * result.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.MedicalOperationSection;

namespace DoctorService.MedicalOperationSection
{
    public interface IMedicalOperationService : IBaseService
    {
        Task<object> CheckPreviousMedicalOperation(int type, int patientId, int clinicId, string doctorUserId);

        Task<SearchResponseViewModel> SuggestByTerm(SuggestSearchModel model, int clinicId, string doctorUserId);

        Task<SearchResponseViewModel> Search(MedicalOperationSearchModel model, int clinicId, string doctorUserId);

        Task<ParseClinicalNoteResult> ParseClinicalNote(ParseClinicalNoteRequest model, int clinicId, string doctorUserId);

    }
}
