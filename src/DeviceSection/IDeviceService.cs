/*
 * Declares retrieval of a clinic's devices as a list of device view models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using HealthyPlusCore.Models.DeviceSection;

namespace DoctorService.DeviceSection
{
    public interface IDeviceService : IBaseService
    {
        Task<List<DeviceViewModel>> GetAll(int clinicId);
    }
}
