/*
 * Extends the shared follow-up interface for cosmetic procedures. It adds View, which returns an
 * untyped result for a record id, and Edit, which takes and returns the page model.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;

namespace DoctorService.MedicalOperationSection.CosmeticSection
{
    public interface IMP_CosmeticProcedureService : HealthyPlusCore.Interface.IBaseMedicalFollowupService<MP_CosmeticProcedureFollowup, CosmeticProcedureFollowupViewModel, MP_CosmeticProcedurePageModel>
    {
        Task<object> View(int id, int clinicId, string clinicUserId);

        Task<MP_CosmeticProcedurePageModel> Edit(MP_CosmeticProcedurePageModel model, int clinicId, string doctorUserId);
    }
}
