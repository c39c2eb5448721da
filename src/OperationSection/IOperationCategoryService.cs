/*
 * Declares listing of operation categories as view models for a clinic and doctor user.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using HealthyPlusCore.Models.OperationSection;

namespace DoctorService.OperationSection
{
    public interface IOperationCategoryService : IBaseService
    {
        Task<List<OperationCategoryViewModel>> GetAll(int clinicId, string doctorUserId);
    }
}
