/*
 * Declares a filtered search over stock consumption records, scoped by clinic id and doctor user
 * id.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.StockTransactionSection;

namespace DoctorService.StockTransactionSection
{
    public interface IStockConsumptionService
    {
        Task<SearchResponseViewModel> Search(StockConsumptionSearchModel model, int clinicId, string doctorUserId);

    }
}
