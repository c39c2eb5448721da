/*
 * Declares a filtered search over operation records, and a totals query that takes the same search
 * model but returns an untyped result.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models;
using DoctorModel.OperationRecordSection;

namespace DoctorService.OperationRecordSection
{
    public interface IOperationRecordService : IBaseService
    {
        Task<SearchResponseViewModel> Search(OperationRecordSearchModel model, int clinicId, string doctorUserId);

        Task<object> SearchTotal(OperationRecordSearchModel model, int clinicId, string clinicUserId);
    }
}
