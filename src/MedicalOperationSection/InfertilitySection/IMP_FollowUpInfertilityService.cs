/*
 * Declares the infertility follow-up service on top of the shared medical follow-up interface. The
 * type arguments link the stored entity, a visit view model and a page model.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;

namespace DoctorService.MedicalOperationSection.InfertilitySection
{
    public interface IMP_FollowUpInfertilityService : HealthyPlusCore.Interface.IBaseMedicalFollowupService<MP_FollowUpInfertility, MP_FollowUpInfertilityVisitViewModel, MP_FollowUpInfertilityPageModel>
    {
        /// <summary>
        /// Edit, Insert and GetById all exchange the full page model, with clinic id and doctor
        /// user id scoping each call.
        /// </summary>
        Task<MP_FollowUpInfertilityPageModel> Edit(MP_FollowUpInfertilityPageModel model, int clinicId, string doctorUserId);

        Task<MP_FollowUpInfertilityPageModel> Insert(MP_FollowUpInfertilityPageModel model, int clinicId, string doctorUserId);

        Task<MP_FollowUpInfertilityPageModel> GetById(int id, int clinicId, string doctorUserId);
    }
}
