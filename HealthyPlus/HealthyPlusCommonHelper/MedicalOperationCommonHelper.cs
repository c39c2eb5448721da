/*
 * Stores, changes and lists a clinic's medical operations. Insert stamps the type, branch, code
 * and creator and saves at once, so the returned entity carries its database id. Edit loads the
 * tracked row, overwrites the editable fields and stamps the modifier. Search narrows by optional
 * patient, doctor, type and whole-day date range, and pages the result.
 */
using Chronicle.Services;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Helpers;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCommonHelper.MedicalOperationSection
{
    public class MedicalOperationCommonHelper : BaseCommonHelper, IMedicalOperationCommonHelper
    {
        public MedicalOperationCommonHelper(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(context, externalLogService, errorLogger, httpContextAccessor)
        {
        }

        public async Task<MedicalOperation> InsertMedicalOperation(MedicalOperation entity, MedicalOperationTypeEnum type, UserTypeEnum userType, int clinicId, string userId)
        {
            // The type always comes from the type argument, whatever the entity held before.
            entity.MedicalOperationTypeId = (int)type;
            // An operation given no branch goes to the clinic's first branch.
            if (entity.ClinicBranchId == 0)
            {
                // Branch ids are ordered, so "first" means the lowest id. A clinic with no branch
                // leaves 0, because FirstOrDefaultAsync yields the default.
                entity.ClinicBranchId = await db.ClinicBranches.Where(s => s.ClinicId == clinicId)
                    .OrderBy(s => s.ClinicBranchId).Select(s => s.ClinicBranchId).FirstOrDefaultAsync();
            }
            // Set4C gives the clinic's next code, for example 13 when its highest stored code is
            // 12.
            entity = await Set4C(entity, clinicId, userId);
            entity.CreatedByType = userType;
            await db.MedicalOperations.AddAsync(entity);
            // Saving here, rather than later, fills in the generated MedicalOperationId before the
            // entity is returned.
            await db.SaveChangesAsync();
            return entity;
        }

        public async Task<MedicalOperation> EditMedicalOperation(MedicalOperationViewModel model, UserTypeEnum userType, int clinicId, string userId)
        {
            // The row is tracked (no AsNoTracking), so SaveChangesAsync writes the changes made
            // below.
            var entity = await db.MedicalOperations.FirstOrDefaultAsync(s => s.MedicalOperationId == model.MedicalOperationId && s.ClinicId == clinicId)
                ?? throw new Exception($"Medical operation with id = {model.MedicalOperationId} not found");
            // The type, clinic, code and creation stamps stay; a missing patient, doctor, branch or
            // date keeps the stored one.
            entity.PatientId = model.PatientId ?? entity.PatientId;
            entity.DoctorId = model.DoctorId ?? entity.DoctorId;
            entity.ClinicBranchId = model.ClinicBranchId ?? entity.ClinicBranchId;
            entity.OperationDate = model.OperationDate ?? entity.OperationDate;
            // Notes is always replaced, so a null in the model clears the stored notes.
            entity.Notes = model.Notes;
            Set2M(entity, userId);
            await db.SaveChangesAsync();
            return entity;
        }

        public async Task<SearchResponseViewModel> Search(MedicalOperationSearchModel model, int clinicId, bool showPatientMobile)
        {
            // DateFrom is moved to 00:00:00 and DateTo to 23:59:59, so both days are fully covered.
            model.DateFrom = DateTimeHelper.ChangeTime(model.DateFrom, 0, 0, 0, 0);
            // The model itself is changed, so the caller sees the widened dates afterwards.
            model.DateTo = DateTimeHelper.ChangeTime(model.DateTo, 23, 59, 59, 0);
            var query = db.MedicalOperations.AsNoTracking().Where(s => s.ClinicId == clinicId
                && (model.PatientId == null || s.PatientId == model.PatientId)
                && (model.DoctorId == null || s.DoctorId == model.DoctorId)
                && (model.MedicalOperationTypeId == null || s.MedicalOperationTypeId == model.MedicalOperationTypeId)
                && (model.DateFrom == null || s.OperationDate >= model.DateFrom)
                && (model.DateTo == null || s.OperationDate <= model.DateTo));
            // Total counts all matches before paging. Newest operations come first, and the id
            // breaks ties so that equal dates keep one order across pages.
            return new SearchResponseViewModel
            {
                Total = await query.CountAsync(),
                Data = await query.OrderByDescending(s => s.OperationDate).ThenByDescending(s => s.MedicalOperationId)
                    .Select(s => new
                    {
                        s.MedicalOperationId,
                        s.Code,
                        s.MedicalOperationTypeId,
                        s.OperationDate,
                        s.Notes,
                        s.ClinicBranchId,
                        Patient = new { s.PatientId, s.Patient.Code, s.Patient.FullName, Mobile = showPatientMobile ? s.Patient.Mobile : null },
                        Doctor = new { s.DoctorId, s.Doctor.Name }
                    })
                    .Skip(model.Skip).Take(model.Take).ToListAsync()
            };
        }
    }
}
