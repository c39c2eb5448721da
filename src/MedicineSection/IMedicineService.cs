/*
 * Declares a term search over medicines, with includeIds passed as a single string.
 */
using System.Threading.Tasks;

namespace DoctorService.MedicineSection
{
    public interface IMedicineService
    {
        Task<object> SearchByTerm(string term, string includeIds, int clinicId,string doctorUserId);
    }
}
