using AutoMapper;
using Chronicle.Services;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.PatientSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DoctorService.MedicalOperationSection.InfertilitySection
{
    public class MP_InfertilitySheetService : BaseMedicalFollowupService<MP_InfertilitySheetFolliculometry, MP_InfertilitySheetFolliculometryViewModel, MP_InfertilitySheetPageModel>, IMP_InfertilitySheetService
    {
        #region Constructor

        public MP_InfertilitySheetService(
            HealthyPlusContext context,
            IExternalApiLoggingService externalLogService,
            IMapper mapper,
            IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor,
            IMedicalOperationCommonHelper medicalOperationCommonHelper) : base(context, externalLogService, mapper, errorLogger, httpContextAccessor, medicalOperationCommonHelper)
        {
            // The base class uses this operation type for this service, and Insert passes it to
            // InsertMedicalOperation.
            type = HealthyPlusCore.Enums.Table.MedicalOperationTypeEnum.MP_InfertilitySheet;
        }

        #endregion Constructor

        #region Private Helpers

        /// <summary>
        /// Tries to safely rollback an EF transaction without masking
        /// the original business exception.
        /// </summary>
        /// <param name="transaction">
        /// Active EF database transaction to rollback.
        /// </param>
        /// <returns>
        /// A task that completes after rollback attempt finishes.
        /// </returns>
        private static async Task SafeRollbackAsync(IDbContextTransaction transaction)
        {
            // Both the rollback and the error log are wrapped so that a failure in either cannot
            // escape the catch blocks of Insert and Edit. Those methods always return null on
            // failure.
            try
            {
                await transaction.RollbackAsync();
            }
            catch
            {
                // Intentionally left empty:
                // rollback failure must not hide the original exception
            }
        }

        /// <summary>
        /// Logs an error without allowing logging failure to replace
        /// the original exception.
        /// </summary>
        /// <param name="ex">
        /// Original exception that triggered failure path.
        /// </param>
        /// <param name="model">
        /// Model/context payload used for error logging.
        /// </param>
        /// <returns>
        /// A task that completes after logging attempt finishes.
        /// </returns>
        private async Task SafeLogErrorAsync(Exception ex, object model)
        {
            try
            {
                await LogError(ex, model);
            }
            catch
            {
                // Swallow logging failures to preserve original exception flow
            }
        }

        /// <summary>
        /// Ensures the page model contains a valid clinic branch id,
        /// and falls back to the clinic's first branch if needed.
        /// </summary>
        /// <param name="model">
        /// Infertility sheet page model being saved.
        /// </param>
        /// <param name="clinicId">
        /// Current clinic id.
        /// </param>
        /// <returns>
        /// A task that completes after branch resolution finishes.
        /// </returns>
        private async Task EnsureClinicBranchId(MP_InfertilitySheetPageModel model, int clinicId)
        {
            if (model.MedicalOperation == null)
                return;

            // Only a missing branch id or one of zero or less is replaced. Any positive id is kept
            // without checking that it belongs to the clinic.
            if (model.MedicalOperation.ClinicBranchId != null &&
                model.MedicalOperation.ClinicBranchId > 0)
                return;

            // Ordering by ClinicBranchId makes the fallback the lowest-numbered branch. When the
            // clinic has no branch the id stays unset.
            ClinicBranch clinicBranch = await db.ClinicBranches
                .Where(b => b.ClinicId == clinicId)
                .OrderBy(b => b.ClinicBranchId)
                .FirstOrDefaultAsync();

            if (clinicBranch != null)
                model.MedicalOperation.ClinicBranchId = clinicBranch.ClinicBranchId;
        }

        /// <summary>
        /// Ensures the medical operation has a doctor id by resolving
        /// it from the authenticated user, with a clinic fallback.
        /// </summary>
        /// <param name="model">
        /// Infertility sheet page model being saved.
        /// </param>
        /// <param name="clinicId">
        /// Current clinic id.
        /// </param>
        /// <param name="doctorUserId">
        /// Authenticated doctor user id.
        /// </param>
        /// <returns>
        /// A task that completes after doctor resolution finishes.
        /// </returns>
        private async Task EnsureDoctorId(MP_InfertilitySheetPageModel model, int clinicId, string doctorUserId)
        {
            if (model.MedicalOperation == null)
                return;

            // A DoctorId that the client already supplied, and that is above zero, is kept as it
            // is and never checked against the user.
            if (model.MedicalOperation.DoctorId != null &&
                model.MedicalOperation.DoctorId > 0)
                return;

            int? doctorId = await ResolveDoctorId(doctorUserId);

            if (doctorId == null || doctorId <= 0)
            {
                // This fallback takes whichever doctor of the clinic the database returns first,
                // because no ordering is applied. It yields 0 when the clinic has no doctors.
                doctorId = await db.Doctors
                    .Where(s => s.ClinicId == clinicId)
                    .Select(s => s.DoctorId)
                    .FirstOrDefaultAsync();
            }

            // Throwing here aborts Insert or Edit inside their try blocks, so the transaction is
            // rolled back and the caller receives null.
            if (doctorId == null || doctorId <= 0)
                throw new Exception($"Doctor not found for clinicId = {clinicId}, doctorUserId = {doctorUserId}");

            model.MedicalOperation.DoctorId = doctorId;
        }

        /// <summary>
        /// Resolves doctor id from the current doctor user id
        /// by checking multiple possible user-id properties.
        /// </summary>
        /// <param name="doctorUserId">
        /// Current authenticated doctor user id.
        /// </param>
        /// <returns>
        /// Resolved doctor id or null if no match found.
        /// </returns>
        private async Task<int?> ResolveDoctorId(string doctorUserId)
        {
            // A blank user id returns null without querying, so EnsureDoctorId falls back to the
            // first doctor of the clinic.
            if (string.IsNullOrWhiteSpace(doctorUserId))
                return null;

            // "UserId" is tried before "DoctorUserId", and the first match above zero wins.
            int? doctorId = await TryResolveDoctorIdByProperty("UserId", doctorUserId);
            if (doctorId != null && doctorId > 0)
                return doctorId;

            doctorId = await TryResolveDoctorIdByProperty("DoctorUserId", doctorUserId);
            if (doctorId != null && doctorId > 0)
                return doctorId;

            return null;
        }

        #endregion Private Helpers

        #region IBaseMedicalFollowupService

        /// <summary>
        /// Loads one infertility sheet page model by medical operation id.
        /// </summary>
        /// <param name="id">
        /// Medical operation id.
        /// </param>
        /// <param name="clinicId">
        /// Current clinic id.
        /// </param>
        /// <param name="doctorUserId">
        /// Authenticated doctor user id.
        /// </param>
        /// <returns>
        /// Returns infertility sheet page model or null when not found.
        /// </returns>
        public async Task<MP_InfertilitySheetPageModel> GetById(int id, int clinicId, string doctorUserId)
        {
            // Every failure, including the not-found exception thrown below, is logged and turned
            // into null. Callers cannot tell a missing operation from a database error.
            try
            {
                MedicalOperation medicalOperation = await db.MedicalOperations
                    .Where(s => s.MedicalOperationId == id && s.ClinicId == clinicId)
                    .FirstOrDefaultAsync();

                if (medicalOperation == null)
                    throw new Exception($"Medical operation with id = {id} not found");

                // A missing sheet row does not count as an error. The page model is then built
                // from the operation alone, with empty sheet fields.
                MP_InfertilitySheet mainModel = await db.MP_InfertilitySheet
                    .Where(s => s.MedicalOperationId == id && s.ClinicId == clinicId)
                    .FirstOrDefaultAsync();

                List<MP_InfertilitySheetFolliculometry> folliculometry = await db.MP_InfertilitySheetFolliculometry
                    .Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id)
                    .ToListAsync();

                MP_InfertilitySheetPageModel output = new MP_InfertilitySheetPageModel();

                if (mainModel != null)
                    output = Mapper.Map<MP_InfertilitySheetPageModel>(mainModel);

                // These fields are set after the mapping so that the operation row always supplies
                // them, whatever the mapped sheet contains.
                output.MedicalOperationId = medicalOperation.MedicalOperationId;
                output.Code = medicalOperation.Code;
                output.MedicalOperation = Mapper.Map<HealthyPlusCore.Models.MedicalOperationSection.MedicalOperationViewModel>(medicalOperation);
                output.Followup = Mapper.Map<List<MP_InfertilitySheetFolliculometryViewModel>>(folliculometry);

                // PatientFiles receives an anonymous projection of name, id and code only, not the
                // full file entity.
                output.PatientFiles = await db.PatientFiles
                    .Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id)
                    .Select(s => new
                    {
                        Name = s.Name,
                        PatientFileId = s.PatientFileId,
                        Code = s.Code
                    })
                    .ToListAsync();

                return output;
            }
            catch (Exception ex)
            {
                await LogError(ex, id);
                return null;
            }
        }

        /// <summary>
        /// Inserts a new infertility sheet together with its linked medical
        /// operation and folliculometry rows.
        /// </summary>
        /// <param name="model">
        /// Infertility sheet page model to insert.
        /// </param>
        /// <param name="clinicId">
        /// Current clinic id.
        /// </param>
        /// <param name="doctorUserId">
        /// Authenticated doctor user id.
        /// </param>
        /// <returns>
        /// Returns saved infertility sheet page model or null on failure.
        /// </returns>
        public async Task<MP_InfertilitySheetPageModel> Insert(MP_InfertilitySheetPageModel model, int clinicId, string doctorUserId)
        {
            // The operation, the sheet and the follicle rows are written in one transaction, so a
            // failure at any step leaves none of them saved.
            await using IDbContextTransaction transaction = await db.Database.BeginTransactionAsync();

            try
            {
                if (model.MedicalOperation == null)
                    throw new Exception("MedicalOperation is required");

                // The doctor is resolved before the branch, and both happen before
                // InsertMedicalOperation so that the operation row is saved with them filled in.
                await EnsureDoctorId(model, clinicId, doctorUserId);
                await EnsureClinicBranchId(model, clinicId);

                MedicalOperation medicalOperation = await InsertMedicalOperation(model.MedicalOperation, type, clinicId, doctorUserId);

                if (medicalOperation == null)
                    throw new Exception("InsertMedicalOperation returned null");

                HealthyPlusCore.Enums.UserTypeEnum userType = await ResolveUserType(doctorUserId);

                // The mapped navigation is cleared so that EF does not insert a second
                // MedicalOperation. The row is linked only through the id of the one just created.
                MP_InfertilitySheet mainModel = Mapper.Map<MP_InfertilitySheet>(model);
                mainModel.MedicalOperation = null;
                mainModel.MedicalOperationId = medicalOperation.MedicalOperationId;
                // The sheet and the follicle rows take the branch from the saved operation, not
                // from the incoming model.
                mainModel.ClinicBranchId = medicalOperation.ClinicBranchId;

                mainModel = await Set4C(mainModel, clinicId, doctorUserId);
                mainModel.CreatedByType = userType;

                db.MP_InfertilitySheet.Add(mainModel);
                // The sheet is saved before the follicle rows are added. The final SaveChanges
                // then writes the follow-up rows only.
                await db.SaveChangesAsync();

                if (model.Followup != null && model.Followup.Count > 0)
                {
                    foreach (var item in model.Followup)
                    {
                        MP_InfertilitySheetFolliculometry folliculometry = Mapper.Map<MP_InfertilitySheetFolliculometry>(item);
                        // The key is reset to 0 so the database generates it. Ids sent by the
                        // client for new rows are ignored on insert.
                        folliculometry.MP_InfertilitySheetFolliculometryId = 0;
                        folliculometry.MedicalOperationId = medicalOperation.MedicalOperationId;
                        folliculometry.ClinicBranchId = medicalOperation.ClinicBranchId;

                        folliculometry = await Set4C(folliculometry, clinicId, doctorUserId);
                        folliculometry.CreatedByType = userType;

                        await db.MP_InfertilitySheetFolliculometry.AddAsync(folliculometry);
                    }
                }

                await db.SaveChangesAsync();
                await transaction.CommitAsync();

                // GetById runs after the commit and may itself return null. Its errors are logged
                // inside GetById, not in this method.
                return await GetById(medicalOperation.MedicalOperationId, clinicId, doctorUserId);
            }
            catch (Exception ex)
            {
                await SafeRollbackAsync(transaction);

                await SafeLogErrorAsync(ex, model);
                return null;
            }
        }

        /// <summary>
        /// Updates an existing infertility sheet together with linked
        /// medical operation and folliculometry rows.
        /// </summary>
        /// <param name="model">
        /// Infertility sheet page model to update.
        /// </param>
        /// <param name="clinicId">
        /// Current clinic id.
        /// </param>
        /// <param name="doctorUserId">
        /// Authenticated doctor user id.
        /// </param>
        /// <returns>
        /// Returns updated infertility sheet page model or null on failure.
        /// </returns>
        public async Task<MP_InfertilitySheetPageModel> Edit(MP_InfertilitySheetPageModel model, int clinicId, string doctorUserId)
        {
            // This check happens before the transaction opens, so a missing id returns null
            // without any logging.
            if (model.MedicalOperationId == null)
                return null;

            await using IDbContextTransaction transaction = await db.Database.BeginTransactionAsync();

            try
            {
                if (model.MedicalOperation == null)
                    throw new Exception("MedicalOperation is required");

                await EnsureDoctorId(model, clinicId, doctorUserId);
                await EnsureClinicBranchId(model, clinicId);

                HealthyPlusCore.Enums.UserTypeEnum userType = await ResolveUserType(doctorUserId);

                // The operation is updated before the sheet. A failure after this point rolls the
                // operation update back as well.
                await EditMedicalOperation(model.MedicalOperation, clinicId, doctorUserId);

                MP_InfertilitySheet mainModel = await db.MP_InfertilitySheet
                    .Where(s => s.MedicalOperationId == model.MedicalOperationId && s.ClinicId == clinicId)
                    .FirstOrDefaultAsync();

                // When the operation exists but no sheet row does yet, Edit creates the sheet
                // instead of failing.
                if (mainModel == null)
                {
                    MedicalOperation medicalOperation = await db.MedicalOperations
                        .AsNoTracking()
                        .Where(x => x.MedicalOperationId == model.MedicalOperationId)
                        .FirstOrDefaultAsync();

                    mainModel = Mapper.Map<MP_InfertilitySheet>(model);
                    mainModel.MedicalOperation = null;
                    mainModel.MedicalOperationId = model.MedicalOperationId.Value;
                    // If the operation cannot be found, the branch falls back to the model's
                    // value. Convert.ToInt32 turns a null into 0.
                    mainModel.ClinicBranchId = medicalOperation != null
                        ? medicalOperation.ClinicBranchId
                        : Convert.ToInt32(model.MedicalOperation.ClinicBranchId);

                    mainModel = await Set4C(mainModel, clinicId, doctorUserId);
                    mainModel.CreatedByType = userType;

                    db.MP_InfertilitySheet.Add(mainModel);
                }
                else
                {
                    // Only these clinical fields are copied onto the tracked row. Ownership,
                    // clinic and creation fields keep their stored values.
                    mainModel.Lady = model.Lady;
                    mainModel.Husband = model.Husband;
                    mainModel.MarriageDuration = model.MarriageDuration;
                    mainModel.Age = model.Age;
                    mainModel.MedicalHistory = model.MedicalHistory;
                    mainModel.SurgicalHistory = model.SurgicalHistory;
                    mainModel.GPA = model.GPA;
                    mainModel.LMP = model.LMP;
                    mainModel.Sex = model.Sex;
                    mainModel.NVD = model.NVD;
                    mainModel.CS = model.CS;
                    mainModel.MaleOccupation = model.MaleOccupation;
                    mainModel.FemaleOccupation = model.FemaleOccupation;
                    mainModel.MaleSpecialHabits = model.MaleSpecialHabits;
                    mainModel.FemaleSpecialHabits = model.FemaleSpecialHabits;
                    mainModel.MalePreviousMarriage = model.MalePreviousMarriage;
                    mainModel.FemalePreviousMarriage = model.FemalePreviousMarriage;
                    mainModel.SemenAnalysis1 = model.SemenAnalysis1;
                    mainModel.SemenAnalysis2 = model.SemenAnalysis2;
                    mainModel.Others = model.Others;
                    mainModel.Ultrasound = model.Ultrasound;
                    mainModel.HSG = model.HSG;
                    mainModel.Laparoscopy = model.Laparoscopy;
                    mainModel.Hysteroscopy = model.Hysteroscopy;
                    mainModel.IVFProtocols = model.IVFProtocols;

                    mainModel = HealthyPlusCommonHelper.BaseCommonHelper.Set2M(mainModel, doctorUserId);
                }

                if (model.Followup != null && model.Followup.Count > 0)
                {
                    foreach (var item in model.Followup)
                    {
                        // Rows are matched on both the operation id and the row id. An id that
                        // belongs to a different operation matches nothing and is inserted as a
                        // new row.
                        MP_InfertilitySheetFolliculometry folliculometry = await db.MP_InfertilitySheetFolliculometry
                            .Where(v => v.MedicalOperationId == model.MedicalOperationId &&
                                        v.MP_InfertilitySheetFolliculometryId == item.MP_InfertilitySheetFolliculometryId)
                            .FirstOrDefaultAsync();

                        if (folliculometry == null)
                        {
                            // This lookup repeats once for every new follow-up row. The result is
                            // the same each time.
                            MedicalOperation medicalOperation = await db.MedicalOperations
                                .AsNoTracking()
                                .Where(x => x.MedicalOperationId == model.MedicalOperationId)
                                .FirstOrDefaultAsync();

                            folliculometry = Mapper.Map<MP_InfertilitySheetFolliculometry>(item);
                            // Id 0, or any unmatched id, leads to an insert with a key generated
                            // by the database.
                            folliculometry.MP_InfertilitySheetFolliculometryId = 0;
                            folliculometry.MedicalOperationId = model.MedicalOperationId.Value;
                            folliculometry.ClinicBranchId = medicalOperation != null
                                ? medicalOperation.ClinicBranchId
                                : Convert.ToInt32(model.MedicalOperation.ClinicBranchId);

                            folliculometry = await Set4C(folliculometry, clinicId, doctorUserId);
                            folliculometry.CreatedByType = userType;

                            db.MP_InfertilitySheetFolliculometry.Add(folliculometry);
                        }
                        else
                        {
                            folliculometry.Date = item.Date;
                            folliculometry.LMP = item.LMP;
                            folliculometry.Drugs = item.Drugs;
                            folliculometry.NumberOfFollicles = item.NumberOfFollicles;
                            folliculometry.SizeOfFollicles = item.SizeOfFollicles;

                            folliculometry = HealthyPlusCommonHelper.BaseCommonHelper.Set2M(folliculometry, doctorUserId);
                        }
                    }
                }

                // Deletions are limited to rows of this operation, so ids from other operations in
                // Followup_Deleted are ignored. The removal is queued after the upserts and saved
                // in the same SaveChanges call.
                if (model.Followup_Deleted != null && model.Followup_Deleted.Count > 0)
                {
                    List<MP_InfertilitySheetFolliculometry> toDelete = await db.MP_InfertilitySheetFolliculometry
                        .Where(v => v.MedicalOperationId == model.MedicalOperationId &&
                                    model.Followup_Deleted.Contains(v.MP_InfertilitySheetFolliculometryId))
                        .ToListAsync();

                    db.MP_InfertilitySheetFolliculometry.RemoveRange(toDelete);
                }

                // One SaveChanges writes the sheet, the added and changed follow-up rows, and the
                // deletions together, before the commit.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();

                return await GetById(model.MedicalOperationId.Value, clinicId, doctorUserId);
            }
            catch (Exception ex)
            {
                await SafeRollbackAsync(transaction);

                await SafeLogErrorAsync(ex, model);
                return null;
            }
        }

        #endregion IBaseMedicalFollowupService
    }
}
