/*
 * Declares operation lookups: the full list for a clinic, a term search with includeIds as a
 * string, and a filtered search that returns the shared search response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.OperationSection;

namespace DoctorService.OperationSection
{
    public interface IOperationService : IBaseService
    {
        Task<List<OperationViewModel>> GetAll(int clinicId, string doctorUserId);

        Task<object> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId);

        Task<SearchResponseViewModel> Search(OperationSearchModel model, int clinicId, string clinicUserId);
    }
}
