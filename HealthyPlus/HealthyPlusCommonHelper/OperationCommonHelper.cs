/*
 * Lists a clinic's catalogue of operations with their categories, filtered by name, code, category
 * and active state, one page at a time.
 */
using Chronicle.Services;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.OperationSection;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCommonHelper.OperationSection
{
    public class OperationCommonHelper : BaseCommonHelper, IOperationCommonHelper
    {
        public OperationCommonHelper(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(context, externalLogService, errorLogger, httpContextAccessor)
        {
        }

        public async Task<SearchResponseViewModel> Search(OperationSearchModel model, int clinicId)
        {
            // Both sides are lowered, so "lase" finds "Laser".
            var name = model.Name?.ToLower();
            // Each null or empty filter is skipped. Code must match exactly, while the name only
            // has to contain the text.
            var query = db.Operations.AsNoTracking().Where(s => s.ClinicId == clinicId
                && (string.IsNullOrEmpty(name) || s.Name.ToLower().Contains(name))
                && (model.Code == null || s.Code == model.Code)
                && (model.OperationCategoryId == null || s.OperationCategoryId == model.OperationCategoryId)
                && (model.IsActive == null || s.IsActive == model.IsActive));
            // Total is counted before paging. Rows come most recently created first, with
            // OperationId breaking ties, and OperationCategory is null for an operation that has
            // none.
            return new SearchResponseViewModel
            {
                Total = await query.CountAsync(),
                Data = await query.OrderByDescending(s => s.CreatedDate).ThenByDescending(s => s.OperationId)
                    .Select(s => new
                    {
                        s.OperationId,
                        s.Code,
                        s.Name,
                        s.Cost,
                        s.IsActive,
                        s.IsLock,
                        s.RelatedToTime,
                        s.OperationTypeId,
                        OperationCategory = s.OperationCategory == null ? null : new { s.OperationCategoryId, s.OperationCategory.Name }
                    })
                    .Skip(model.Skip).Take(model.Take).ToListAsync()
            };
        }
    }
}
