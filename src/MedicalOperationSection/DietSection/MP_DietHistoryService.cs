/*
 * Builds, creates and updates a clinic-scoped diet-history record that hangs off a medical
 * operation, together with its list of follow-up measurement rows. GetById assembles the view
 * model from the operation, the optional diet-history row, its follow-ups and the patient files
 * linked to the operation. Insert and Edit do their writes inside one database transaction and
 * then re-read the result through GetById, so callers get the stored state. Both write paths first
 * fill in a missing doctor id on the operation from the caller's user id. Failures are logged and
 * returned as null rather than thrown.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using DoctorModel.MedicalOperationSection.DietSection;
using HealthyPlusCommonHelper;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.DietSection;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.PatientSection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace DoctorService.MedicalOperationSection.DietSection
{
    public partial class MP_DietHistoryService : BaseMedicalExtendedFollowupService<MP_DietHistory, MP_DietHistoryViewModel, MP_DietHistoryFollowup, MP_DietHistoryFollowupViewModel>, IMP_DietHistoryService
    {
        public MP_DietHistoryService(HealthyPlusContext context, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor, IMedicalOperationCommonHelper medicalOperationCommonHelper) : base(context, externalLogService, mapper, errorLogger, httpContextAccessor, medicalOperationCommonHelper)
        {
            // Insert passes this type to InsertMedicalOperation, so operations created through
            // this service carry the diet-history type.
            type = MedicalOperationTypeEnum.MP_DietHistory;
        }

        public async Task<MP_DietHistoryViewModel> GetById(int id, int clinicId, string doctorUserId)
        {
            try
            {
                // The operation must exist under the given clinic. A missing id, or an id that
                // belongs to another clinic, throws here, and the catch turns that into a null
                // result.
                var medicalOperation = await db.MedicalOperations
                 .Where(s => s.MedicalOperationId == id && s.ClinicId == clinicId)
                 .FirstOrDefaultAsync();

                if (medicalOperation is null)
                    throw new Exception($"Medical operation with id = {id} not found");

                // The diet-history row is optional. When it is absent, the result still carries
                // the operation data with the diet fields left at their defaults.
                var dietHistory = await db.MP_DietHistories
                    .Where(s => s.MedicalOperationId == id && s.ClinicId == clinicId)
                    .FirstOrDefaultAsync();

                var followup = await db.MP_DietHistoryFollowups
                    .Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id).ToListAsync();

                var resModel = new MP_DietHistoryViewModel();
                if (dietHistory != null)
                {
                    resModel = Mapper.Map<MP_DietHistoryViewModel>(dietHistory);
                }
                // These are set after mapping so they always come from the operation row, even
                // when no diet-history row exists.
                resModel.MedicalOperationId = medicalOperation.MedicalOperationId;
                resModel.Code = medicalOperation.Code;
                resModel.MedicalOperation =
                    Mapper.Map<HealthyPlusCore.Models.MedicalOperationSection.MedicalOperationViewModel>(medicalOperation);
                resModel.Followup = Mapper.Map<List<MP_DietHistoryFollowupViewModel>>(followup);


                // Only the name, id and code of each file are sent, projected as anonymous
                // objects.
                resModel.PatientFiles = await db.PatientFiles
                    .Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id)
                    .Select(s => new { Name = s.Name, PatientFileId = s.PatientFileId, Code = s.Code })
                    .ToListAsync();


                return resModel;
            }
            catch (Exception ex)
            {
                // A failed read is logged with the requested id and reported as null. Insert and
                // Edit pass that null on to their own callers.
                await LogError(ex, id);
                return null;
            }

        }

        public async Task<MP_DietHistoryViewModel> Insert(MP_DietHistoryViewModel model, int clinicId, string doctorUserId)
        {
            // The diet-history and follow-up writes below share this transaction. Any exception
            // reaches the catch, which rolls them back together.
            using var transaction = db.Database.BeginTransaction();
            try
            {
                if (model.MedicalOperation == null)
                    throw new Exception("MedicalOperation is required");

                // The doctor id is resolved before the operation is inserted, so the new operation
                // is stored with it.
                await EnsureDoctorId(model, doctorUserId);

                var medicalOperation = await InsertMedicalOperation(model.MedicalOperation, type, clinicId, doctorUserId);
                if (medicalOperation == null)
                    throw new Exception("InsertMedicalOperation returned null");

                var entity = Mapper.Map<MP_DietHistory>(model);
                // Clearing the navigation leaves only the foreign key as the link. This keeps the
                // mapped operation object from being added to the context as a second new entity.
                // The branch is copied from the operation that was just inserted.
                entity.MedicalOperation = null;
                entity.MedicalOperationId = medicalOperation.MedicalOperationId;
                entity.ClinicBranchId = medicalOperation.ClinicBranchId;
                entity = await Set4C(entity, clinicId, doctorUserId);
                db.MP_DietHistories.Add(entity);
                // The diet-history row is saved on its own before the follow-ups are added.
                await db.SaveChangesAsync();

                if (model.Followup != null && model.Followup.Count > 0)
                {
                    foreach (var item in model.Followup)
                    {
                        var followup = Mapper.Map<MP_DietHistoryFollowup>(item);
                        // The key is reset to 0 so the database generates it, whatever id the
                        // client sent.
                        followup.MP_DietHistoryFollowupId = 0;
                        followup.MedicalOperationId = medicalOperation.MedicalOperationId;
                        if (followup != null)
                            followup.ClinicBranchId = medicalOperation.ClinicBranchId;
                        followup = await Set4C(followup, clinicId, doctorUserId);
                        await db.MP_DietHistoryFollowups.AddAsync(followup);
                    }
                }
                // The follow-ups are saved before the commit, and GetById then reads the committed
                // data.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();

                return await GetById(medicalOperation.MedicalOperationId, clinicId, doctorUserId);
            }
            catch (Exception ex)
            {
                // After the rollback, every exception in the inner chain is written with its
                // depth. For example, a wrapped database error prints "[0] …" for the outer
                // exception and "[1] …" for its inner one.
                await transaction.RollbackAsync();
                var e = ex; int depth = 0;
                while (e != null) { Console.WriteLine($"[{depth}] {e.GetType().Name}: {e.Message}"); e = e.InnerException; depth++; }
                await LogError(ex, model);
                return null;
            }
        }

        public async Task<MP_DietHistoryViewModel> Edit(MP_DietHistoryViewModel model, int clinicId, string doctorUserId)
        {
            // Without an operation id there is nothing to edit, so this returns null before any
            // transaction is opened.
            if (!model.MedicalOperationId.HasValue)
                return null;

            using var transaction = db.Database.BeginTransaction();
            try
            {
                if (model.MedicalOperation == null)
                    throw new Exception("MedicalOperation is required");

                await EnsureDoctorId(model, doctorUserId);
                // The operation is updated first, then the diet-history row. A missing row is
                // created rather than treated as an error, so Edit also works for operations that
                // never had diet data.
                await EditMedicalOperation(model.MedicalOperation, clinicId, doctorUserId);
                var entity = await db.MP_DietHistories
                     .FirstOrDefaultAsync(m => m.MedicalOperationId == model.MedicalOperationId && m.ClinicId == clinicId);

                if (entity == null)
                {
                    // The operation is read untracked and only for its branch. If it is not found,
                    // the branch falls back to the one sent in the model.
                    var medicalOperation = await db.MedicalOperations.AsNoTracking()
                        .FirstOrDefaultAsync(x => x.MedicalOperationId == model.MedicalOperationId.Value);

                    entity = Mapper.Map<MP_DietHistory>(model);
                    entity.MedicalOperation = null;
                    entity.MedicalOperationId = model.MedicalOperationId.Value;
                    entity.ClinicBranchId = medicalOperation?.ClinicBranchId ?? Convert.ToInt32(model.MedicalOperation.ClinicBranchId);
                    entity = await Set4C(entity, clinicId, doctorUserId);
                    db.MP_DietHistories.Add(entity);
                }
                else
                {

                    // Only the fields listed here are copied onto the tracked entity. A new
                    // diet-history column stays unchanged by Edit until it is added to this list.
                    entity.ConsumeCaffeineDaily = model.ConsumeCaffeineDaily;
                    entity.CaffeineDaily = model.CaffeineDaily;
                    entity.ConsumeSweetsFrequently = model.ConsumeSweetsFrequently;
                    entity.SweetsFrequently = model.SweetsFrequently;
                    entity.UseSpicyFoods = model.UseSpicyFoods;
                    entity.SpicyFoods = model.SpicyFoods;
                    entity.HaveChronicDisease = model.HaveChronicDisease;
                    entity.ChronicDisease = model.ChronicDisease;
                    entity.DoPreviousSurgeries = model.DoPreviousSurgeries;
                    entity.PreviousSurgeries = model.PreviousSurgeries;
                    entity.HasAnyAllergies = model.HasAnyAllergies;
                    entity.AnyAllergies = model.AnyAllergies;
                    entity.HasLocalizedObesity = model.HasLocalizedObesity;
                    entity.LocalizedObesity = model.LocalizedObesity;
                    entity.HaveIrregularMenstrualCycle = model.HaveIrregularMenstrualCycle;
                    entity.CurrentlyPregnantOrBreastfeeding = model.CurrentlyPregnantOrBreastfeeding;
                    entity.PastWeightReductionTrials = model.PastWeightReductionTrials;
                    entity = BaseCommonHelper.Set2M(entity, doctorUserId);
                }

                // Each incoming follow-up is matched by its id within this operation and clinic.
                // With no match, for example an id of 0 for a row added on the client, a new row
                // with a generated key is inserted.
                if (model.Followup is not null)
                {
                    foreach (var item in model.Followup)
                    {
                        var followup = await db.MP_DietHistoryFollowups
                            .FirstOrDefaultAsync(s => s.MedicalOperationId == model.MedicalOperationId && s.ClinicId == clinicId && s.MP_DietHistoryFollowupId == item.MP_DietHistoryFollowupId);

                        if (followup == null)
                        {
                            // This lookup runs again for every new follow-up in the list.
                            var medicalOperation = await db.MedicalOperations.AsNoTracking()
                                .FirstOrDefaultAsync(x => x.MedicalOperationId == model.MedicalOperationId.Value);

                            followup = Mapper.Map<MP_DietHistoryFollowup>(item);
                            followup.MP_DietHistoryFollowupId = 0;
                            followup.MedicalOperationId = model.MedicalOperationId.Value;
                            if (followup != null)
                                followup.ClinicBranchId = medicalOperation?.ClinicBranchId ?? Convert.ToInt32(model.MedicalOperation.ClinicBranchId);
                            followup = await Set4C(followup, clinicId, doctorUserId);
                            db.MP_DietHistoryFollowups.Add(followup);
                        }
                        else
                        {
                            // As with the diet row, only these measurement fields and notes are
                            // updated on an existing follow-up.
                            followup.Date = item.Date;
                            followup.Weight = item.Weight;
                            followup.Chest = item.Chest;
                            followup.AbdomenUpper = item.AbdomenUpper;
                            followup.AbdomenLower = item.AbdomenLower;
                            followup.Waist = item.Waist;
                            followup.RightLeg = item.RightLeg;
                            followup.LeftLeg = item.LeftLeg;
                            followup.RightArm = item.RightArm;
                            followup.LeftArm = item.LeftArm;
                            followup.Notes = item.Notes;
                            followup = BaseCommonHelper.Set2M(followup, doctorUserId);
                        }
                    }
                }

                // Deletion ids are filtered by this operation and clinic, so ids of other
                // operations' follow-ups are ignored. Follow-ups that appear in neither list are
                // left as they are.
                if (model.Followup_Deleted is not null && model.Followup_Deleted.Count > 0)
                {
                    var deletedFollowups = await db.MP_DietHistoryFollowups
                        .Where(s => s.MedicalOperationId == model.MedicalOperationId && s.ClinicId == clinicId && model.Followup_Deleted.Contains(s.MP_DietHistoryFollowupId))
                        .ToListAsync();
                    db.MP_DietHistoryFollowups.RemoveRange(deletedFollowups);
                }

                // A single save applies the upsert, the follow-up changes and the deletions
                // together before the commit.
                await db.SaveChangesAsync();


                await transaction.CommitAsync();

                // The re-read returns the saved state. It can still be null if GetById itself
                // fails.
                return await GetById(model.MedicalOperationId.Value, clinicId, doctorUserId);

            }
            catch (Exception ex)
            {
                // The rollback and chained error output work the same way as in Insert.
                await transaction.RollbackAsync();
                var e = ex;
                int depth = 0;
                while (e != null) { Console.WriteLine($"[{depth}] {e.GetType().Name}: {e.Message}"); e = e.InnerException; depth++; }
                await LogError(ex, model);
                return null;
            }
        }

        /// <summary>
        /// A positive DoctorId already on the operation is kept. Otherwise one is looked up from
        /// the user id. If the lookup finds nothing, the model is left unchanged and the operation
        /// is saved without a doctor id.
        /// </summary>
        private async Task EnsureDoctorId(MP_DietHistoryViewModel model, string doctorUserId)
        {
            if (model.MedicalOperation == null || (model.MedicalOperation.DoctorId.HasValue && model.MedicalOperation.DoctorId > 0))
                return;
            var doctorId = await ResolveDoctorId(doctorUserId);
            if (doctorId.HasValue && doctorId > 0)
                model.MedicalOperation.DoctorId = doctorId;
        }

        /// <summary>
        /// Returns the first positive id found by matching the user id against "UserId", then
        /// against "DoctorUserId". Returns null for a blank user id or when neither lookup gives a
        /// positive result.
        /// </summary>
        private async Task<int?> ResolveDoctorId(string doctorUserId)
        {
            // جرّب العثور على دكتور عن طريق UserId
            if (string.IsNullOrWhiteSpace(doctorUserId))
                return null;

            var resolved = await TryResolveDoctorIdByProperty("UserId", doctorUserId);
            if (resolved.HasValue && resolved.Value > 0)
                return resolved;

            // This second lookup runs only when the "UserId" match returned null or a value of 0
            // or less.
            resolved = await TryResolveDoctorIdByProperty("DoctorUserId", doctorUserId);
            if (resolved.HasValue && resolved.Value > 0)
                return resolved;

            return null;
        }
    }
}
