/*
 * Declares listing of all medical operation types. Unlike most services here, it takes no clinic
 * id or user id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using HealthyPlusCore.Models.MedicalOperationSection;

namespace DoctorService.MedicalOperationSection
{
    public interface IMedicalOperationTypeService : IBaseService
    {
        Task<List<MedicalOperationTypeViewModel>> GetAll();
    }
}
