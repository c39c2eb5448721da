/*
 * Makes sure a clinic has a configuration row for every kind in ClinicConfigTypeEnum, adding a row
 * whose Json is "{}" for each kind the clinic lacks. It saves only when at least one kind is
 * missing.
 */
using Chronicle.Services;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCommonHelper
{
    public class UserInterfaceService : BaseCommonHelper, IUserInterfaceService
    {
        public UserInterfaceService(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(context, externalLogService, errorLogger, httpContextAccessor)
        {
        }

        public async Task Check(int clinicId)
        {
            var types = await db.ClinicConfigs.Where(s => s.ClinicId == clinicId).Select(s => s.TypeId).ToListAsync();
            // Except compares enum values and yields distinct results. Stored TypeIds that are not
            // enum members simply never appear in missing.
            var missing = Enum.GetValues<ClinicConfigTypeEnum>().Except(types).ToList();
            if (missing.Count == 0)
            {
                return;
            }
            // All the new rows are added together and written in the single SaveChangesAsync that
            // follows.
            await db.ClinicConfigs.AddRangeAsync(missing.Select(s => new ClinicConfig { ClinicId = clinicId, TypeId = s, Json = "{}" }));
            await db.SaveChangesAsync();
        }
    }
}
