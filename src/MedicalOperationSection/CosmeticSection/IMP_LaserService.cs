/*
 * Extends the shared follow-up interface for laser records with View, which gives an untyped
 * result for an id, and Edit, which works on the page model.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;

namespace DoctorService.MedicalOperationSection.CosmeticSection
{
    public interface IMP_LaserService : HealthyPlusCore.Interface.IBaseMedicalFollowupService<MP_Laser, MP_LaserViewModel, MP_LaserPageModel>
    {
        Task<object> View(int id, int clinicId, string clinicUserId);

        Task<MP_LaserPageModel> Edit(MP_LaserPageModel model, int clinicId, string doctorUserId);
    }
}
