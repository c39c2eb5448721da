/*
 * Declares get, insert, edit and delete for diet history records. Every call exchanges one view
 * model and is scoped by clinic id and doctor user id, and Delete reports its outcome as a bool.
 */
using System.Threading.Tasks;
using DoctorModel.MedicalOperationSection.DietSection;

namespace DoctorService.MedicalOperationSection.DietSection
{
    public interface IMP_DietHistoryService : IBaseService
    {
        Task<MP_DietHistoryViewModel> GetById(int id, int clinicId, string doctorUserId);

        Task<MP_DietHistoryViewModel> Insert(MP_DietHistoryViewModel model, int clinicId, string doctorUserId);

        Task<MP_DietHistoryViewModel> Edit(MP_DietHistoryViewModel model, int clinicId, string doctorUserId);

        Task<bool> Delete(int id, int clinicId, string doctorUserId);
    }
}
