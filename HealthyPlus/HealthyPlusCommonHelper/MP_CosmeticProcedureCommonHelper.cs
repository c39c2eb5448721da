/*
 * Fits the follow-up sheet logic to cosmetic procedure rows: rows and view models are matched by
 * MP_CosmeticProcedureFollowupId, and an edit copies the date, procedure type, area and notes.
 */
using Chronicle.Services;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;
using Microsoft.AspNetCore.Http;

namespace HealthyPlusCommonHelper.MedicalOperationSection.CosmeticSection
{
    public class MP_CosmeticProcedureCommonHelper : BaseMedicalFollowupCommonHelper<MP_CosmeticProcedureFollowup, CosmeticProcedureFollowupViewModel, MP_CosmeticProcedurePageModel>, IMP_CosmeticProcedureCommonHelper
    {
        public MP_CosmeticProcedureCommonHelper(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(context, externalLogService, errorLogger, httpContextAccessor)
        {
        }

        protected override int RowId(MP_CosmeticProcedureFollowup row) => row.MP_CosmeticProcedureFollowupId;

        protected override int? ModelId(CosmeticProcedureFollowupViewModel item) => item.MP_CosmeticProcedureFollowupId;

        /// <summary>
        /// Only these four fields are copied. The id, code, clinic, branch and creation stamps stay
        /// as the base class set them.
        /// </summary>
        protected override void Copy(CosmeticProcedureFollowupViewModel item, MP_CosmeticProcedureFollowup row)
        {
            row.Date = item.Date;
            row.MP_CosmeticProcedureTypeId = item.MP_CosmeticProcedureTypeId;
            row.Area = item.Area;
            row.Notes = item.Notes;
        }
    }
}
