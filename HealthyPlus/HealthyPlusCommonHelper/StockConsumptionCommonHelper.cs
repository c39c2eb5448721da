/*
 * Pages through one clinic's stock consumption rows for a search screen. Search first widens the
 * date range to whole days, then builds one filtered query and runs it twice: once to count every
 * match, and once to fetch the requested page. The page is ordered newest first and projected into
 * an anonymous shape that carries the doctor's and the drug's names.
 */
using Chronicle.Services;
using HealthyPlusCore.Helpers;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.StockTransactionSection;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCommonHelper.StockConsumptionSection
{
    public class StockConsumptionCommonHelper : BaseCommonHelper, IStockConsumptionCommonHelper
    {
        public StockConsumptionCommonHelper(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(context, externalLogService, errorLogger, httpContextAccessor)
        {
        }

        /// <summary>
        /// Search changes the caller's model, because DateFrom and DateTo are overwritten in place.
        /// A filter left null drops out of the query. A DateTo of 09:15 becomes 23:59:59 on the
        /// same day.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(StockConsumptionSearchModel model, int clinicId)
        {
            // DateFrom is moved to 00:00:00 and DateTo to 23:59:59, so both days are fully covered.
            model.DateFrom = DateTimeHelper.ChangeTime(model.DateFrom, 0, 0, 0, 0);
            // ChangeTime keeps a null as null, so a missing bound still disables its clause in the
            // query below.
            model.DateTo = DateTimeHelper.ChangeTime(model.DateTo, 23, 59, 59, 0);
            // A null DoctorList matches any doctor, but an empty list matches no row at all, since
            // Contains on it is never true.
            var query = db.StockConsumptions.AsNoTracking().Where(s => s.ClinicId == clinicId
                && (model.DoctorList == null || model.DoctorList.Contains(s.DoctorId))
                && (model.DrugId == null || s.DrugId == model.DrugId)
                && (model.DateFrom == null || s.Date >= model.DateFrom)
                && (model.DateTo == null || s.Date <= model.DateTo));
            // Total is counted before Skip and Take are applied. Ordering by StockConsumptionId
            // after Date keeps rows with the same Date in a fixed order from page to page.
            return new SearchResponseViewModel
            {
                Total = await query.CountAsync(),
                Data = await query.OrderByDescending(s => s.Date).ThenByDescending(s => s.StockConsumptionId)
                    .Select(s => new
                    {
                        s.StockConsumptionId,
                        s.Code,
                        s.Date,
                        s.Count,
                        s.Notes,
                        s.ClinicBranchId,
                        Doctor = new { s.DoctorId, s.Doctor.Name },
                        Drug = new { s.DrugId, s.Drug.Name }
                    })
                    .Skip(model.Skip).Take(model.Take).ToListAsync()
            };
        }
    }
}
