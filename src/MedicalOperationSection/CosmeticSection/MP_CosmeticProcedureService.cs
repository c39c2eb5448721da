/*
 * Doctor-side service for cosmetic procedure follow-ups, built on the shared medical follow-up
 * base class and a procedure helper. View passes reads to the helper. Edit updates the parent
 * medical operation through the base class and then the procedure details through the helper, both
 * inside one database transaction. Both methods log any exception and return null rather than
 * throwing, so callers must check for null.
 */
using DoctorModel.MedicalOperationSection.CosmeticSection;
using DoctorModel.MedicalOperationSection.CosmeticSection.Lookup;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;
using HealthyPlusCore.Enums.Table;
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel.MedicalOperationSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;
using HealthyPlusCore.Enums;
using HealthyPlusCommonHelper.MedicalOperationSection.CosmeticSection;

namespace DoctorService.MedicalOperationSection.CosmeticSection
{
    public class MP_CosmeticProcedureService : BaseMedicalFollowupService<MP_CosmeticProcedureFollowup, CosmeticProcedureFollowupViewModel, MP_CosmeticProcedurePageModel>, IMP_CosmeticProcedureService
    {
        /// <summary>
        /// Holds the procedure-specific view and edit logic; this service adds the transaction and
        /// error handling around it.
        /// </summary>
        private readonly IMP_CosmeticProcedureCommonHelper procedureCommonHelper;

        public MP_CosmeticProcedureService(
            HealthyPlusContext context,
            IExternalApiLoggingService externalLogService,
            IMapper mapper,
            IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor,
            IMedicalOperationCommonHelper medicalOperationCommonHelper,
            IMP_CosmeticProcedureCommonHelper procedureCommonHelper) :
            base(context, externalLogService, mapper, errorLogger, httpContextAccessor, medicalOperationCommonHelper)
        {
            // Records the operation type in the field inherited from the base class, where the
            // base members can read it.
            type = MedicalOperationTypeEnum.Procedure;
            this.procedureCommonHelper = procedureCommonHelper;
        }

        public async Task<object> View(int id, int clinicId, string clinicUserId)
        {
            try
            {
                return await procedureCommonHelper.View(id, clinicId, false);
            }
            catch (Exception ex)
            {
                await LogError(ex, id);
                return null;
            }
        }

        public async Task<MP_CosmeticProcedurePageModel> Edit(MP_CosmeticProcedurePageModel model, int clinicId, string doctorUserId)
        {
            // Only an existing medical operation can be edited; a model without an id gets null
            // back before any transaction is opened.
            if (!model.MedicalOperation.MedicalOperationId.HasValue)
            {
                return null;
            }

            // One transaction covers both the base operation edit and the procedure edit on this
            // context, so a failure in either step undoes the writes made on it.
            var transaction = db.Database.BeginTransaction();

            try
            {
                var data = await EditMedicalOperation(model.MedicalOperation, clinicId, doctorUserId);

                // Runs after the base edit because it needs the MedicalOperationId that the base
                // edit returns.
                await procedureCommonHelper.Edit(model, data.MedicalOperationId, UserTypeEnum.Doctor, clinicId, doctorUserId);

                await transaction.CommitAsync();

                // Reloads the saved record after the commit, so the caller gets the stored state
                // instead of its own input.
                return await GetById(data.MedicalOperationId, clinicId, doctorUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }
    }
}
