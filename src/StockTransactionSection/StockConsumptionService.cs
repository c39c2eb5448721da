/*
 * Stock consumption search for doctors that narrows the shared helper's search to the calling
 * doctor.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCommonHelper.StockConsumptionSection;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.StockTransactionSection;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;

namespace DoctorService.StockTransactionSection
{
    public class StockConsumptionService : BaseService, IStockConsumptionService
    {
        private readonly IStockConsumptionCommonHelper _stockConsumptionCommonHelper;

        public StockConsumptionService(
            HealthyPlusContext db,
            IExternalApiLoggingService externalLogService,
            IMapper mapper,
            IStockConsumptionCommonHelper stockConsumptionCommonHelper,
            IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {
            _stockConsumptionCommonHelper = stockConsumptionCommonHelper;
        }
        public async Task<SearchResponseViewModel> Search(StockConsumptionSearchModel model, int clinicId, string doctorUserId)
        {
            try
            {
                // Overwrites any doctor filter in the model with the caller's own DoctorId, so
                // results cover only that doctor. An unknown doctor user id throws here and ends
                // in the catch.
                model.DoctorList = [await GetDoctorId(doctorUserId)];
                return await _stockConsumptionCommonHelper.Search(model, clinicId);
            }
            catch (Exception ex)
            {
                // Errors are logged together with the search model and reach the caller as a null
                // response.
                await LogError(ex, model);
                return null;
            }
        }
    }
}
