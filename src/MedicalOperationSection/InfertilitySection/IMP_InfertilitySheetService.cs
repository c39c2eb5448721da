using System.Threading.Tasks;
using DraleTecCore.Models.MedicalOperationSection.InfertilitySection;
using DraleTecModel.MedicalOperationSection.InfertilitySection;

namespace DoctorService.MedicalOperationSection.InfertilitySection
{
    public interface IMP_InfertilitySheetService : DraleTecCore.Interface.IBaseMedicalFollowupService<MP_InfertilitySheet, MP_InfertilitySheetFolliculometryViewModel, MP_InfertilitySheetPageModel>
    {
        /// <summary>
        /// Infertility sheet service, built around folliculometry visits; Edit, Insert and GetById
        /// operate on the whole sheet page model.
        /// </summary>
        Task<MP_InfertilitySheetPageModel> Edit(MP_InfertilitySheetPageModel model, int clinicId, string doctorUserId);

        Task<MP_InfertilitySheetPageModel> Insert(MP_InfertilitySheetPageModel model, int clinicId, string doctorUserId);

        Task<MP_InfertilitySheetPageModel> GetById(int id, int clinicId, string doctorUserId);
    }
}
