/*
 * Loads, creates and updates an antenatal care record and its list of visits, all tied to one
 * medical operation and filtered by clinic. Insert and Edit each run inside one database
 * transaction. Each fills in a missing doctor and clinic branch on the incoming operation, writes
 * the operation through base-class helpers, then writes the care record and its visits, commits,
 * and reloads the result through GetById. An exception inside either transaction rolls it back, is
 * logged, and yields null instead of propagating. Edit also updates visits matched by id, adds
 * unmatched ones, and removes the ids listed in Followup_Deleted.
 */
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using Chronicle.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using HealthyPlusCommonHelper;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.AntenatalSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusCore.Enums;
using HealthyPlusModel.PatientSection;

namespace DoctorService.MedicalOperationSection.AntenatalSection
{
    /// <summary>
    /// The base class is given the visit entity, its view model and the page model as type
    /// arguments. The db context, Mapper, type, LogError, Set4C and the operation helpers used
    /// below all come from it.
    /// </summary>
    public class MP_AntenatalCareService : BaseMedicalFollowupService<MP_AntenatalCareVisit, MP_AntenatalCareVisitViewModel, MP_AntenatalCarePageModel>, IMP_AntenatalCareService
    {
        public MP_AntenatalCareService(HealthyPlusContext context, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor, IMedicalOperationCommonHelper medicalOperationCommonHelper) : base(context, externalLogService, mapper, errorLogger, httpContextAccessor, medicalOperationCommonHelper)
        {
            // Insert passes this value to InsertMedicalOperation, so every operation created here
            // is recorded as antenatal care.
            this.type = MedicalOperationTypeEnum.MP_AntenatalCare;
        }

        public async Task<MP_AntenatalCarePageModel> GetById(int id, int clinicId, string doctorUserId)
        {
            try
            {

                // Filtering on clinicId means an operation id belonging to another clinic is
                // treated as not found. That throws, gets logged below, and the caller receives
                // null.
                var main = await db.MedicalOperations.Where(s => s.MedicalOperationId == id && s.ClinicId == clinicId).FirstOrDefaultAsync();
                if (main == null)
                {
                    throw new Exception($"Medical operation with id = {id} not found");
                }

                var antenatalCare = await db.MP_AntenatalCares.Where(s => s.MedicalOperationId == id && s.ClinicId == clinicId).FirstOrDefaultAsync();
                var followup = await db.MP_AntenatalCareVisits.Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id).ToListAsync();

                var model = new MP_AntenatalCarePageModel();
                // If the operation has no antenatal row yet, the model keeps only the operation
                // data set below and empty care fields.
                if (antenatalCare != null)
                {
                    model = Mapper.Map<MP_AntenatalCarePageModel>(antenatalCare);
                }
                // Id and code are taken from the operation row after mapping, so they hold even
                // when no care row exists.
                model.MedicalOperationId = main.MedicalOperationId;
                model.Code = main.Code;

                model.MedicalOperation = Mapper.Map<MedicalOperationViewModel>(main);
                // All visits of the operation are returned in one list, and an operation without
                // visits yields an empty list.
                model.Followup = Mapper.Map<List<MP_AntenatalCareVisitViewModel>>(followup);

                // Only name, id and code of each file are projected, so file contents are never
                // loaded here.
                var files = await db.PatientFiles.Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id).Select(s => new
                {
                    Name = s.Name,
                    PatientFileId = s.PatientFileId,
                    Code = s.Code
                }).ToListAsync();
                model.PatientFiles = files;

                return model;
            }
            catch (Exception ex)
            {
                await LogError(ex, id);
                return null;
            }
        }

        public async Task<MP_AntenatalCarePageModel> Insert(MP_AntenatalCarePageModel model, int clinicId, string doctorUserId)
        {
            // Use DbContext transaction
            await using var transaction = await db.Database.BeginTransactionAsync();
            // On any exception the catch rolls back, logs the model and returns null. The await
            // using disposes the transaction in every case.
            try
            {
                if (model.MedicalOperation == null)
                {
                    throw new Exception("MedicalOperation is required");
                }
                // Both helpers change model.MedicalOperation in place before it is inserted. A
                // missing doctor throws here, before anything is written.
                await EnsureDoctorId(model, clinicId, doctorUserId);
                await EnsureClinicBranchId(model, clinicId);

                var operation = await InsertMedicalOperation(
                    model.MedicalOperation,
                    type,
                    clinicId,
                    doctorUserId
                );

                if (operation == null)
                {
                    throw new Exception("InsertMedicalOperation returned null");
                }

                // One user type is resolved up front and stamped on the care row and on every
                // visit.
                var userType = await ResolveUserType(doctorUserId);

                var main = Mapper.Map<MP_AntenatalCare>(model);
                // Clearing the navigation stops Add from inserting the mapped operation as a
                // second row. The link is carried only by the id set next.
                main.MedicalOperation = null;
                main.MedicalOperationId = operation.MedicalOperationId;
                // The null check above guarantees operation here, so the fallback to 0 applies
                // only if its branch id is null.
                main.ClinicBranchId = operation?.ClinicBranchId ?? 0;

                // Set audit fields
                main = await Set4C(main, clinicId, doctorUserId);

                main.CreatedByType = userType;
                db.MP_AntenatalCares.Add(main);

                // Save main first (generate ID)
                await db.SaveChangesAsync();

                // Followup insert
                if (model.Followup != null && model.Followup.Count > 0)
                {
                    foreach (var item in model.Followup)
                    {
                        var fu = Mapper.Map<MP_AntenatalCareVisit>(item);

                        // Any id sent by the client is reset so the database assigns a new key to
                        // each visit.
                        fu.MP_AntenatalCareVisitId = 0;
                        fu.MedicalOperationId = operation.MedicalOperationId;

                        fu.ClinicBranchId = operation?.ClinicBranchId ?? 0;

                        fu = await Set4C(fu, clinicId, doctorUserId);
                        fu.CreatedByType = userType;

                        await db.MP_AntenatalCareVisits.AddAsync(fu);
                    }
                }

                // This second save writes the visits, still inside the same transaction as the
                // care row.
                await db.SaveChangesAsync();

                // Commit transaction
                await transaction.CommitAsync();

                // Return updated data
                return await GetById(operation.MedicalOperationId, clinicId, doctorUserId);
            }
            catch (Exception ex)
            {
                await SafeRollbackAsync(transaction);
                await SafeLogErrorAsync(ex, model);
                return null;
            }
        }

        public async Task<MP_AntenatalCarePageModel> Edit(MP_AntenatalCarePageModel model, int clinicId, string doctorUserId)
        {
            // Without an operation id there is nothing to edit, so this returns before a
            // transaction is opened.
            if (!model.MedicalOperationId.HasValue)
            {
                return null;
            }

            // Transaction with ROLLBACK
            await using var transaction = await db.Database.BeginTransactionAsync();

            try
            {
                if (model.MedicalOperation == null)
                {
                    throw new Exception("MedicalOperation is required");
                }
                await EnsureDoctorId(model, clinicId, doctorUserId);
                await EnsureClinicBranchId(model, clinicId);

                var userType = await ResolveUserType(doctorUserId);

                // Update Operation
                await EditMedicalOperation(model.MedicalOperation, clinicId, doctorUserId);

                // Update / Insert MP_AntenatalCare
                var antenatalCare = await db.MP_AntenatalCares
                    .FirstOrDefaultAsync(s => s.MedicalOperationId == model.MedicalOperationId && s.ClinicId == clinicId);

                // The operation exists but has no care row yet, so one is created from the model
                // instead of being updated.
                if (antenatalCare == null)
                {
                    // Get main operation
                    var operation = await db.MedicalOperations
                        .AsNoTracking()
                        .FirstOrDefaultAsync(x => x.MedicalOperationId == model.MedicalOperationId && x.ClinicId == clinicId);

                    var main = Mapper.Map<MP_AntenatalCare>(model);
                    main.MedicalOperation = null;
                    main.MedicalOperationId = model.MedicalOperationId.Value;
                    main.ClinicBranchId = operation?.ClinicBranchId ?? 0;

                    main = await Set4C(main, clinicId, doctorUserId);
                    main.CreatedByType = userType;
                    db.MP_AntenatalCares.Add(main);
                }
                else
                {
                    // Only these fields are copied onto the tracked entity, and SaveChangesAsync
                    // below writes them. Other properties of the stored row stay unchanged.
                    antenatalCare.MarriageDuration = model.MarriageDuration;
                    antenatalCare.Age = model.Age;
                    antenatalCare.GPA = model.GPA;
                    antenatalCare.LMP = model.LMP;
                    antenatalCare.EDD = model.EDD;
                    antenatalCare.RH = model.RH;
                    antenatalCare.NVD = model.NVD;
                    antenatalCare.CS = model.CS;
                    antenatalCare.MedicalHistory = model.MedicalHistory;
                    antenatalCare.SurgicalHistory = model.SurgicalHistory;

                    antenatalCare = BaseCommonHelper.Set2M(antenatalCare, doctorUserId);
                }

                // Insert / Update Followups
                if (model.Followup != null && model.Followup.Count > 0)
                {
                    foreach (var item in model.Followup)
                    {
                        // The lookup is limited to this operation and clinic. An id of 0, or an id
                        // of a visit under another operation, matches nothing, so that item is
                        // inserted as a new visit with a fresh key. For example, visit 15 of
                        // operation 9, sent while editing operation 12, becomes a new row under
                        // 12.
                        var exist = await db.MP_AntenatalCareVisits
                            .FirstOrDefaultAsync(v =>
                                v.ClinicId == clinicId &&
                                v.MedicalOperationId == model.MedicalOperationId &&
                                v.MP_AntenatalCareVisitId == item.MP_AntenatalCareVisitId);

                        if (exist == null)
                        {
                            exist = Mapper.Map<MP_AntenatalCareVisit>(item);
                            exist.MP_AntenatalCareVisitId = 0;
                            exist.MedicalOperationId = model.MedicalOperationId.Value;

                            var operation = await db.MedicalOperations
                                .AsNoTracking()
                                .FirstOrDefaultAsync(x => x.MedicalOperationId == model.MedicalOperationId && x.ClinicId == clinicId);

                            exist.ClinicBranchId = operation?.ClinicBranchId ?? 0;

                            exist = await Set4C(exist, clinicId, doctorUserId);
                            exist.CreatedByType = userType;

                            db.MP_AntenatalCareVisits.Add(exist);
                        }
                        else
                        {
                            // These fields are written onto the tracked visit and saved with
                            // everything else in the final SaveChangesAsync.
                            exist.Date = item.Date;
                            exist.VisitNumber = item.VisitNumber;
                            exist.GA = item.GA;
                            exist.Hb = item.Hb;
                            exist.SinglePregnancy = item.SinglePregnancy;
                            exist.BP = item.BP;
                            exist.Urine = item.Urine;
                            exist.Presentation = item.Presentation;
                            exist.Weight = item.Weight;
                            exist.RBS = item.RBS;
                            exist.GW = item.GW;
                            exist.LL = item.LL;
                            exist.Other = item.Other;
                            exist.Placenta = item.Placenta;
                            exist.AFI = item.AFI;
                            exist.Complaint = item.Complaint;

                            exist = BaseCommonHelper.Set2M(exist, doctorUserId);
                        }
                    }
                }

                // Delete follow-ups
                if (model.Followup_Deleted != null && model.Followup_Deleted.Count > 0)
                {
                    // Deletions are also limited to this operation and clinic, and ids that match
                    // nothing are ignored. Updates run before deletes, so an id listed both in
                    // Followup and Followup_Deleted ends up deleted, because the same tracked
                    // instance is marked for removal.
                    var followToDelete = await db.MP_AntenatalCareVisits
                        .Where(v =>
                            v.ClinicId == clinicId &&
                            v.MedicalOperationId == model.MedicalOperationId &&
                            model.Followup_Deleted.Contains(v.MP_AntenatalCareVisitId))
                        .ToListAsync();

                    if (followToDelete.Any())
                    {
                        db.MP_AntenatalCareVisits.RemoveRange(followToDelete);
                    }
                }

                // Final save
                await db.SaveChangesAsync();

                // Commit
                await transaction.CommitAsync();

                // Return updated data
                return await GetById(
                    model.MedicalOperationId.Value,
                    clinicId,
                    doctorUserId
                );
            }
            catch (Exception ex)
            {
                await SafeRollbackAsync(transaction);
                await SafeLogErrorAsync(ex, model);
                return null;
            }
        }

        /// <summary>
        /// Any exception from the rollback is swallowed. This keeps the original error being logged
        /// and the caller still receiving null.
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
        /// A failure while logging is swallowed so the calling catch block can still return null.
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
        /// Keeps a positive branch id from the caller. Otherwise it takes the lowest branch id of
        /// the clinic, so branches 7 and 3 give 3. With no branches the value is left as it was.
        /// </summary>
        private async Task EnsureClinicBranchId(MP_AntenatalCarePageModel model, int clinicId)
        {
            if (model.MedicalOperation == null)
            {
                return;
            }

            if (model.MedicalOperation.ClinicBranchId > 0)
            {
                return;
            }

            var branch = await db.ClinicBranches
                .Where(b => b.ClinicId == clinicId)
                .OrderBy(b => b.ClinicBranchId)
                .FirstOrDefaultAsync();

            if (branch != null)
            {
                model.MedicalOperation.ClinicBranchId = branch.ClinicBranchId;
            }
        }

        /// <summary>
        /// A positive DoctorId is kept as sent. Otherwise the doctor is resolved from the user id,
        /// and if that fails, the first doctor row the query returns for the clinic is used.
        /// </summary>
        private async Task EnsureDoctorId(MP_AntenatalCarePageModel model, int clinicId, string doctorUserId)
        {
            if (model.MedicalOperation == null)
            {
                return;
            }

            if (model.MedicalOperation.DoctorId > 0)
            {
                return;
            }

            var doctorId = await ResolveDoctorId(doctorUserId);
            if (doctorId == null || doctorId <= 0)
            {
                doctorId = await db.Doctors
                    .Where(s => s.ClinicId == clinicId)
                    .Select(s => s.DoctorId)
                    .FirstOrDefaultAsync();
            }

            // If the clinic has no doctors either, the exception aborts the surrounding Insert or
            // Edit, which then rolls back and returns null.
            if (doctorId == null || doctorId <= 0)
            {
                throw new Exception($"Doctor not found for clinicId = {clinicId}, doctorUserId = {doctorUserId}");
            }

            model.MedicalOperation.DoctorId = doctorId;
        }

        /// <summary>
        /// A blank user id returns null at once. Otherwise the id is looked up under the property
        /// name UserId first, then DoctorUserId, and a non-positive result counts as not found.
        /// </summary>
        private async Task<int?> ResolveDoctorId(string doctorUserId)
        {
            if (string.IsNullOrWhiteSpace(doctorUserId))
            {
                return null;
            }

            var doctorId = await TryResolveDoctorIdByProperty("UserId", doctorUserId);

            if (doctorId != null && doctorId > 0)
            {
                return doctorId;
            }

            doctorId = await TryResolveDoctorIdByProperty("DoctorUserId", doctorUserId);

            if (doctorId != null && doctorId > 0)
            {
                return doctorId;
            }

            return null;
        }
    }
}
