/*
 * Doctor-side service for laser follow-ups, built on the shared medical follow-up base class and a
 * laser helper. View passes reads to the helper. Edit first updates the parent medical operation
 * through the base class, then the laser details through the helper, inside one database
 * transaction. Any exception is logged and turned into a null result.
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
    public class MP_LaserService : BaseMedicalFollowupService<MP_Laser, MP_LaserViewModel, MP_LaserPageModel>, IMP_LaserService
    {
        /// <summary>
        /// Holds the laser-specific view and edit logic; this class only wraps it with a
        /// transaction and error logging.
        /// </summary>
        private readonly IMP_LaserCommonHelper laserCommonHelper;

        public MP_LaserService(
            HealthyPlusContext context,
            IExternalApiLoggingService externalLogService,
            IMapper mapper,
            IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor,
            IMedicalOperationCommonHelper medicalOperationCommonHelper,
            IMP_LaserCommonHelper laserCommonHelper) :
            base(context, externalLogService, mapper, errorLogger, httpContextAccessor, medicalOperationCommonHelper)
        {
            // Stores the Laser operation type in the inherited field, where the base members can
            // read it.
            type = MedicalOperationTypeEnum.Laser;
            this.laserCommonHelper = laserCommonHelper;
        }

        public async Task<object> View(int id, int clinicId, string clinicUserId)
        {
            try
            {
                return await laserCommonHelper.View(id, clinicId, false);
            }
            catch (Exception ex)
            {
                // The failure is logged against the requested id, and null becomes the caller's
                // only failure signal.
                await LogError(ex, id);
                return null;
            }
        }

        public async Task<MP_LaserPageModel> Edit(MP_LaserPageModel model, int clinicId, string doctorUserId)
        {
            // A model without a MedicalOperationId cannot be edited and returns null without
            // opening a transaction.
            if (!model.MedicalOperation.MedicalOperationId.HasValue)
            {
                return null;
            }

            var transaction = db.Database.BeginTransaction();

            try
            {
                var data = await EditMedicalOperation(model.MedicalOperation, clinicId, doctorUserId);

                // Must follow the base edit, since it uses the MedicalOperationId returned there,
                // and tags the change as made by a doctor.
                await laserCommonHelper.Edit(model, data.MedicalOperationId, UserTypeEnum.Doctor, clinicId, doctorUserId);

                await transaction.CommitAsync();

                return await GetById(data.MedicalOperationId, clinicId, doctorUserId);
            }
            catch (Exception ex)
            {
                // Rolls back before logging so no partial laser or operation changes stay; the
                // whole model is logged for context.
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
