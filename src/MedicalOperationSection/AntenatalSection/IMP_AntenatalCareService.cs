/*
 * Declares the antenatal care service on top of the shared medical follow-up interface. Its type
 * arguments link the stored entity, a visit view model and a page model.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection;
using HealthyPlusModel.MedicalOperationSection.AntenatalSection;

namespace DoctorService.MedicalOperationSection.AntenatalSection
{
    public interface IMP_AntenatalCareService : HealthyPlusCore.Interface.IBaseMedicalFollowupService<MP_AntenatalCare, MP_AntenatalCareVisitViewModel, MP_AntenatalCarePageModel>
    {
        /// <summary>
        /// Edit, Insert and GetById exchange the whole page model, not a single visit.
        /// </summary>
        Task<MP_AntenatalCarePageModel> Edit(MP_AntenatalCarePageModel model, int clinicId, string doctorUserId);

        Task<MP_AntenatalCarePageModel> Insert(MP_AntenatalCarePageModel model, int clinicId, string doctorUserId);

        Task<MP_AntenatalCarePageModel> GetById(int id, int clinicId, string doctorUserId);

    }
}
