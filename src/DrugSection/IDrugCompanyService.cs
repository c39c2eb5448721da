/*
 * Declares retrieval of a clinic's drug companies as a list of view models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DoctorModel.DrugSection;

namespace DoctorService.DrugSection
{
    public interface IDrugCompanyService : IBaseService
    {
        Task<List<DrugCompanyViewModel>> GetAll(int clinicId);
    }
}
