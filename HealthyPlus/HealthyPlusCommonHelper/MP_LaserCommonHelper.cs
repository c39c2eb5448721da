/*
 * Fits the follow-up sheet logic to laser sessions: rows are matched by MP_LaserId, and an edit
 * copies the date, area, pulses and notes.
 */
using Chronicle.Services;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;
using Microsoft.AspNetCore.Http;

namespace HealthyPlusCommonHelper.MedicalOperationSection.CosmeticSection
{
    public class MP_LaserCommonHelper : BaseMedicalFollowupCommonHelper<MP_Laser, MP_LaserViewModel, MP_LaserPageModel>, IMP_LaserCommonHelper
    {
        public MP_LaserCommonHelper(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(context, externalLogService, errorLogger, httpContextAccessor)
        {
        }

        protected override int RowId(MP_Laser row) => row.MP_LaserId;

        protected override int? ModelId(MP_LaserViewModel item) => item.MP_LaserId;

        /// <summary>
        /// The row's id, code, branch and stamps are left to the base class; no other field is
        /// overwritten.
        /// </summary>
        protected override void Copy(MP_LaserViewModel item, MP_Laser row)
        {
            row.Date = item.Date;
            row.Area = item.Area;
            row.Pulses = item.Pulses;
            row.Notes = item.Notes;
        }
    }
}
