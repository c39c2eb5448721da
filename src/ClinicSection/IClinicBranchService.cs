/*
 * Declares retrieval of one clinic's branches as a list of branch view models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using HealthyPlusCore.Models.ClinicSection;

namespace DoctorService.ClinicSection
{
    public interface IClinicBranchService : IBaseService
    {
        Task<List<ClinicBranchViewModel>> GetAll(int clinicId);
    }
}
