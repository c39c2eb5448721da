/*
 * Reads, creates and updates an infertility follow-up record linked to a medical operation, along
 * with its list of visit rows, all scoped to one clinic. Insert and Edit each run inside a single
 * database transaction. Each first fills in a missing doctor and clinic branch on the incoming
 * model's MedicalOperation, then writes the operation, the follow-up header and the visits,
 * commits, and reloads the saved state through GetById, so callers get the same shape as a read.
 * On any exception, Insert and Edit roll back, log and return null instead of throwing, and
 * GetById also logs and returns null. The rollback and logging helpers swallow their own failures,
 * so a catch block cannot throw a second time.
 */
using AutoMapper;
using Chronicle.Services;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusCommonHelper;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.PatientSection;

namespace DoctorService.MedicalOperationSection.InfertilitySection
{
    public partial class MP_FollowUpInfertilityService :
    BaseMedicalFollowupService<
        MP_FollowUpInfertilityVisit,
        MP_FollowUpInfertilityVisitViewModel,
        MP_FollowUpInfertilityPageModel
    >, IMP_FollowUpInfertilityService
    {
        public MP_FollowUpInfertilityService(
            HealthyPlusContext context,
            IExternalApiLoggingService externalLogService,
            IMapper mapper,
            IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor,
            IMedicalOperationCommonHelper medicalOperationCommonHelper
        ) : base(
            context,
            externalLogService,
            mapper,
            errorLogger,
            httpContextAccessor,
            medicalOperationCommonHelper
        )
        {
            // Insert passes this type to InsertMedicalOperation, so operations created here are
            // tagged with the infertility follow-up type.
            type = MedicalOperationTypeEnum.MP_FollowUpInfertility;
        }

        public async Task<MP_FollowUpInfertilityPageModel> GetById(int id, int clinicId, string doctorUserId)
        {
            try
            {
                // The clinic filter means an id that belongs to another clinic is treated as not
                // found; the exception below then lands in the catch and the method returns null.
                var medicalOperation = await db.MedicalOperations.FirstOrDefaultAsync(s => s.MedicalOperationId == id && s.ClinicId == clinicId);

                if (medicalOperation == null)
                    throw new Exception($"Medical operation with id = {id} not found");

                // The header row is optional. When it is absent, the model starts empty and only
                // the operation fields, visits and files are filled in, so an operation with no
                // infertility details can still be shown.
                var item = await db.MP_FollowUpInfertility
                    .FirstOrDefaultAsync(s => s.MedicalOperationId == id && s.ClinicId == clinicId);

                // Loads every visit for the operation in this clinic, with no ordering applied.
                var followup = await db.MP_FollowUpInfertilityVisits
                    .Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id)
                    .ToListAsync();

                var model = new MP_FollowUpInfertilityPageModel();

                if (item != null)
                {
                    // The mapped header replaces the empty model. The assignments that follow
                    // overwrite whatever the mapper set for operation id, code and
                    // MedicalOperation, so those fields always come from the operation row.
                    model = Mapper.Map<MP_FollowUpInfertilityPageModel>(item);
                }

                model.MedicalOperationId = medicalOperation.MedicalOperationId;
                model.Code = medicalOperation.Code;
                model.MedicalOperation = Mapper.Map<MedicalOperationViewModel>(medicalOperation);
                model.Followup = Mapper.Map<List<MP_FollowUpInfertilityVisitViewModel>>(followup);

                // Only name, id and code are read for each attached file, and the property
                // receives anonymous objects holding just those three fields.
                model.PatientFiles = await db.PatientFiles
                    .Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id)
                    .Select(s => new { s.Name, s.PatientFileId, s.Code })
                    .ToListAsync();

                return model;
            }
            catch (Exception ex)
            {
                // Every failure, including the not-found case above, is logged against the
                // requested id and turned into a null result, so callers must check for null.
                await LogError(ex, id);

                return null;
            }
        }

        public async Task<MP_FollowUpInfertilityPageModel> Insert(
            MP_FollowUpInfertilityPageModel model,
            int clinicId,
            string doctorUserId
        )
        {
            // The one transaction spans both SaveChangesAsync calls below, so a failure while
            // adding visits also rolls back the header row saved by the first call.
            await using var transaction = await db.Database.BeginTransactionAsync();

            try
            {
                if (model.MedicalOperation == null)
                    throw new Exception("MedicalOperation is required");

                // Order matters here. The doctor and branch are filled in on
                // model.MedicalOperation before InsertMedicalOperation reads it, so the new
                // operation gets the fallback values when the client sent none.
                await EnsureDoctorId(model, clinicId, doctorUserId);

                await EnsureClinicBranchId(model, clinicId);

                var medicalOperation = await InsertMedicalOperation(model.MedicalOperation, type, clinicId, doctorUserId);

                if (medicalOperation == null)
                    throw new Exception("InsertMedicalOperation returned null");

                var role = await ResolveUserType(doctorUserId);

                var item = Mapper.Map<MP_FollowUpInfertility>(model);

                // Clearing the navigation property keeps EF Core from adding the mapped operation
                // object alongside the header. The header is linked to the saved operation by id
                // only.
                item.MedicalOperation = null;
                item.MedicalOperationId = medicalOperation.MedicalOperationId;

                // The branch is copied from the saved operation rather than the model, so the
                // header and its visits carry the operation's branch.
                item.ClinicBranchId = medicalOperation.ClinicBranchId;

                // Set4C returns the entity that is kept, so the result must be assigned back to
                // item.
                item = await Set4C(item, clinicId, doctorUserId);

                item.CreatedByType = role;

                db.MP_FollowUpInfertility.Add(item);

                // This first save writes the header. The visits added in the loop are written by
                // the later save in the same transaction.
                await db.SaveChangesAsync();

                if (model.Followup != null && model.Followup.Count > 0)
                {
                    foreach (var visit in model.Followup)
                    {
                        var followup = Mapper.Map<MP_FollowUpInfertilityVisit>(visit);

                        // The id is forced to 0 so each visit is inserted as a new row. For
                        // example, a visit sent with id 12 still gets a fresh id from the
                        // database.
                        followup.MP_FollowUpInfertilityVisitId = 0;

                        followup.MedicalOperationId = medicalOperation.MedicalOperationId;

                        if (followup != null)
                        {
                            followup.ClinicBranchId = medicalOperation.ClinicBranchId;
                        }

                        followup = await Set4C(followup, clinicId, doctorUserId);

                        followup.CreatedByType = role;

                        await db.MP_FollowUpInfertilityVisits.AddAsync(followup);
                    }
                }

                await db.SaveChangesAsync();

                await transaction.CommitAsync();

                // The result is read back through GetById after the commit. If that read fails,
                // null is returned even though the data is already committed.
                return await GetById(medicalOperation.MedicalOperationId, clinicId, doctorUserId);
            }
            catch (Exception ex)
            {
                await SafeRollbackAsync(transaction);
                await SafeLogErrorAsync(ex, model);

                return null;
            }
        }

        public async Task<MP_FollowUpInfertilityPageModel> Edit(
            MP_FollowUpInfertilityPageModel model,
            int clinicId,
            string doctorUserId
        )
        {
            // Without an operation id there is nothing to edit, so the method returns before a
            // transaction is opened.
            if (model.MedicalOperationId == null)
                return null;

            await using var transaction = await db.Database.BeginTransactionAsync();

            try
            {
                await EnsureDoctorId(model, clinicId, doctorUserId);

                await EnsureClinicBranchId(model, clinicId);

                var role = await ResolveUserType(doctorUserId);

                // The operation row is updated before the header and visits are touched, all
                // within the same transaction.
                await EditMedicalOperation(model.MedicalOperation, clinicId, doctorUserId);

                var item = await db.MP_FollowUpInfertility
                    .FirstOrDefaultAsync(m =>
                        m.MedicalOperationId == model.MedicalOperationId && m.ClinicId == clinicId);

                // If this operation has no header yet, one is created. Its branch comes from the
                // stored operation, read without tracking, or else from the model. Convert.ToInt32
                // turns a null model branch into 0, so a missing operation together with a null
                // branch gives branch 0.
                if (item == null)
                {
                    var medicalOperation = await db.MedicalOperations.AsNoTracking()
                        .FirstOrDefaultAsync(x => x.MedicalOperationId == model.MedicalOperationId);

                    item = Mapper.Map<MP_FollowUpInfertility>(model);

                    item.MedicalOperationId = model.MedicalOperationId.Value;
                    item.MedicalOperation = null;

                    item.ClinicBranchId = medicalOperation?.ClinicBranchId ?? Convert.ToInt32(model.MedicalOperation.ClinicBranchId);

                    item = await Set4C(item, clinicId, doctorUserId);

                    item.CreatedByType = role;

                    db.MP_FollowUpInfertility.Add(item);
                }
                else
                {
                    // Only these five header fields are copied on update; every other stored
                    // column keeps its value.
                    item.Lady = model.Lady;
                    item.Husband = model.Husband;
                    item.MarriageDuration = model.MarriageDuration;
                    item.Age = model.Age;
                    item.Number = model.Number;

                    // Set2M receives the user id, and the entity it returns is the one kept.
                    item = item.Set2M(doctorUserId);
                }

                if (model.Followup != null)
                {
                    foreach (var visit in model.Followup)
                    {
                        // Each incoming visit is looked up by its id within the same operation and
                        // clinic. A new visit with id 0, or an id belonging to another operation,
                        // finds nothing and is inserted as a new row with its id reset to 0.
                        var followup = await db.MP_FollowUpInfertilityVisits
                            .FirstOrDefaultAsync(s =>
                                s.MedicalOperationId == model.MedicalOperationId &&
                                s.ClinicId == clinicId &&
                                s.MP_FollowUpInfertilityVisitId == visit.MP_FollowUpInfertilityVisitId);

                        if (followup == null)
                        {
                            var medicalOperation = await db.MedicalOperations.AsNoTracking()
                                .FirstOrDefaultAsync(x => x.MedicalOperationId == model.MedicalOperationId);

                            followup = Mapper.Map<MP_FollowUpInfertilityVisit>(visit);

                            followup.MP_FollowUpInfertilityVisitId = 0;

                            followup.MedicalOperationId = model.MedicalOperationId.Value;

                            if (followup != null)
                            {
                                followup.ClinicBranchId = medicalOperation?.ClinicBranchId ?? Convert.ToInt32(model.MedicalOperation.ClinicBranchId);
                            }


                            followup = await Set4C(followup, clinicId, doctorUserId);

                            followup.CreatedByType = role;

                            db.MP_FollowUpInfertilityVisits.Add(followup);
                        }
                        else
                        {
                            // An existing visit is updated field by field. TechniqueIds is stored
                            // as a comma-joined string, so [3, 7] becomes "3,7", and a null list
                            // stores null.
                            followup.Date = visit.Date;
                            followup.OperationId = visit.OperationId;
                            followup.TransferTypeId = visit.TransferTypeId;
                            followup.TechniqueIds = visit.TechniqueIds != null ? string.Join(",", visit.TechniqueIds) : null;
                            followup.NumberOfEmbryos = visit.NumberOfEmbryos;
                            followup.NumberOfTries = visit.NumberOfTries;
                            followup.NumberOfDays = visit.NumberOfDays;
                            followup.Notes = visit.Notes;

                            followup = followup.Set2M(doctorUserId);
                        }
                    }
                }

                // Only ids listed in Followup_Deleted that also belong to this operation and
                // clinic are removed, and unknown ids are ignored. A visit left out of Followup
                // but not listed here stays in the database.
                if (model.Followup_Deleted != null && model.Followup_Deleted.Count > 0)
                {
                    var deletedVisits = await db.MP_FollowUpInfertilityVisits
                        .Where(s =>
                            s.MedicalOperationId == model.MedicalOperationId &&
                            s.ClinicId == clinicId &&
                            model.Followup_Deleted.Contains(s.MP_FollowUpInfertilityVisitId)
                        )
                        .ToListAsync();

                    db.MP_FollowUpInfertilityVisits.RemoveRange(deletedVisits);
                }

                // This single save writes the header change, the visit inserts and updates, and
                // the removals together.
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

        /// <summary>
        /// Rollback errors are discarded so the caller's catch block can still go on to log and
        /// return null.
        /// </summary>
        private static async Task SafeRollbackAsync(IDbContextTransaction transaction)
        {
            try
            {
                await transaction.RollbackAsync();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logging failures are discarded for the same reason, so an error while recording an error
        /// cannot escape Insert or Edit.
        /// </summary>
        private async Task SafeLogErrorAsync(Exception ex, object model)
        {
            try
            {
                await LogError(ex, model);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The branch is filled in only when it is missing or not positive, and the lowest
        /// ClinicBranchId in the clinic is chosen. For example, branch 0 with clinic branches 5 and
        /// 9 becomes 5. If the clinic has no branches, the value is left as it was.
        /// </summary>
        private async Task EnsureClinicBranchId(
            MP_FollowUpInfertilityPageModel model,
            int clinicId
        )
        {
            if (model.MedicalOperation == null)
                return;

            if (model.MedicalOperation.ClinicBranchId.HasValue && model.MedicalOperation.ClinicBranchId > 0)
                return;

            var branch = await db.ClinicBranches
                .Where(b => b.ClinicId == clinicId)
                .OrderBy(b => b.ClinicBranchId)
                .FirstOrDefaultAsync();

            if (branch != null)
                model.MedicalOperation.ClinicBranchId = branch.ClinicBranchId;
        }

        /// <summary>
        /// A positive DoctorId is kept. Otherwise the id is resolved from the user id, and failing
        /// that, the first doctor row of the clinic is used, with no ordering applied. Selecting an
        /// int yields 0 when no doctor exists, and that fails the positive check and throws; in
        /// Insert and Edit this leads to rollback and a null result.
        /// </summary>
        private async Task EnsureDoctorId(
            MP_FollowUpInfertilityPageModel model,
            int clinicId,
            string doctorUserId
        )
        {
            if (model.MedicalOperation == null)
                return;

            if (model.MedicalOperation.DoctorId.HasValue && model.MedicalOperation.DoctorId > 0)
                return;

            var doctorId = await ResolveDoctorId(doctorUserId);

            if (doctorId == null || doctorId <= 0)
            {
                doctorId = await db.Doctors
                    .Where(s => s.ClinicId == clinicId)
                    .Select(s => s.DoctorId)
                    .FirstOrDefaultAsync();
            }

            if (doctorId == null || doctorId <= 0)
                throw new Exception(
                    $"Doctor not found for clinicId = {clinicId}, doctorUserId = {doctorUserId}");

            model.MedicalOperation.DoctorId = doctorId;
        }

        /// <summary>
        /// The UserId property is tried first and DoctorUserId second, and the first positive
        /// result wins. A blank user id skips both lookups and returns null.
        /// </summary>
        private async Task<int?> ResolveDoctorId(string doctorUserId)
        {
            if (string.IsNullOrWhiteSpace(doctorUserId))
                return null;

            var doctorId =
                await TryResolveDoctorIdByProperty("UserId", doctorUserId);

            if (doctorId != null && doctorId > 0)
                return doctorId;

            doctorId =
                await TryResolveDoctorIdByProperty("DoctorUserId", doctorUserId);

            if (doctorId != null && doctorId > 0)
                return doctorId;

            return null;
        }
    }
}
