/*
 * Declares lookup of a clinic by id and of its configuration entries, which are returned untyped.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models.ClinicSection;

namespace DoctorService.ClinicSection
{
    public interface IClinicService : IBaseService
    {
        Task<ClinicViewModel> GetById(int clinicId);

        Task<object> GetConfig(int clinicId);
    }
}
