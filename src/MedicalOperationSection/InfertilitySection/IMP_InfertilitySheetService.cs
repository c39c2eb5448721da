/*
 * Declares the infertility sheet service on the shared follow-up interface. Here the detail view
 * model is a folliculometry entry, not a visit.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;

namespace DoctorService.MedicalOperationSection.InfertilitySection
{
    public interface IMP_InfertilitySheetService : HealthyPlusCore.Interface.IBaseMedicalFollowupService<MP_InfertilitySheet, MP_InfertilitySheetFolliculometryViewModel, MP_InfertilitySheetPageModel>
    {
        /// <summary>
        /// Edit, Insert and GetById all work on the full page model, and each call is scoped by
        /// clinic id and doctor user id.
        /// </summary>
        Task<MP_InfertilitySheetPageModel> Edit(MP_InfertilitySheetPageModel model, int clinicId, string doctorUserId);

        Task<MP_InfertilitySheetPageModel> Insert(MP_InfertilitySheetPageModel model, int clinicId, string doctorUserId);

        Task<MP_InfertilitySheetPageModel> GetById(int id, int clinicId, string doctorUserId);
    }
}
