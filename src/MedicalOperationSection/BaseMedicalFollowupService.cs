/*
 * Provides read, create and delete operations for a medical operation together with its follow-up
 * rows of type T1, handed to callers as the composite model T3 whose follow-up list holds T2
 * items. Every query filters by clinic id as well as operation id, so a record belonging to
 * another clinic is treated as not found. Insert and Delete run inside a database transaction and
 * roll it back on any exception. All three methods log errors and return null or false instead of
 * throwing, and Insert ends by reloading its result through GetById.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DoctorModel.MedicalOperationSection;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusCore.Interface;
using HealthyPlusModel;
using HealthyPlusModel.Interface;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.PatientSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using HealthyPlusCore.Models.MedicalOperationSection;
using Chronicle.Services;
using AutoMapper;
using Microsoft.EntityFrameworkCore.Storage;

namespace DoctorService.MedicalOperationSection;

public class BaseMedicalFollowupService<T1, T2, T3> : BaseMedicalService, HealthyPlusCore.Interface.IBaseMedicalFollowupService<T1, T2, T3>
    where T1 : class, IClinicInterface, IUserOperationInterface, IMedicalOperationInterface
    where T2 : class, ICodeInterface
    where T3 : class, ICodeInterface, IMedicalExtendedFollowupInterface<T2>, new()
{
    public BaseMedicalFollowupService(
        HealthyPlusContext context, IExternalApiLoggingService externalLogService,
        IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor,
        IMedicalOperationCommonHelper medicalOperationCommonHelper) : base(context, externalLogService, mapper, errorLogger, httpContextAccessor, medicalOperationCommonHelper)
    {
    }

    /// <summary>
    /// Builds the composite model from three queries: the operation itself, its follow-up rows
    /// mapped to T2, and its patient files projected to name, id and code only.
    /// </summary>
    public async Task<T3> GetById(int id, int clinicId, string doctorUserId)
    {
        try
        {
            var medicalOperation = await db.MedicalOperations.FirstOrDefaultAsync(s => s.MedicalOperationId == id && s.ClinicId == clinicId) ?? throw new Exception($"Medical operation with id = {id} not found");

            var followups = await db.Set<T1>().Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id).ToListAsync();

            var model = new T3()
            {
                MedicalOperationId = medicalOperation.MedicalOperationId,
                Code = medicalOperation.Code,
                MedicalOperation = Mapper.Map<MedicalOperationViewModel>(medicalOperation),
                Followup = Mapper.Map<List<T2>>(followups),
                PatientFiles = await db.PatientFiles.Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id).Select(s => new
                {
                    s.Name,
                    s.PatientFileId,
                    s.Code,
                }).ToListAsync()
            };

            return model;
        }
        catch (Exception ex)
        {
            // A missing operation is thrown inside the try, so the caller gets null for it, just
            // as for any other failure.
            await LogError(ex, id);
            return null;
        }

    }

    public async Task<T3> Insert(T3 model, int clinicId, string doctorUserId)
    {
        using var transaction = db.Database.BeginTransaction();
        try
        {
            // The operation is created first because each follow-up row needs its generated
            // MedicalOperationId.
            var medicalOperation = await InsertMedicalOperation(model.MedicalOperation, type, clinicId, doctorUserId);

            if (model.Followup != null && model.Followup.Count > 0)
            {
                foreach (var item in model.Followup)
                {
                    var entity = Mapper.Map<T1>(item);
                    entity.MedicalOperationId = medicalOperation.MedicalOperationId;
                    // The branch id is copied from the operation before Set4C and filled in again
                    // afterwards only when it is still zero. A nonzero branch set by Set4C is
                    // therefore kept, while an unset one falls back to the operation's branch.
                    if (entity is BaseMultiUserBranchTable branch)
                    {
                        branch.ClinicBranchId = medicalOperation.ClinicBranchId;
                    }
                    entity = await Set4C(entity, clinicId, doctorUserId);
                    if (entity is BaseMultiUserBranchTable branch2 && branch2.ClinicBranchId == 0)
                    {
                        branch2.ClinicBranchId = medicalOperation.ClinicBranchId;
                    }
                    // Each row is saved on its own, but all saves stay inside the open
                    // transaction, so a failure on a later item also undoes the earlier items and
                    // the operation.
                    await db.Set<T1>().AddAsync(entity);
                    await db.SaveChangesAsync();
                }
            }

            await db.SaveChangesAsync();
            await transaction.CommitAsync();

            // The reload runs after the commit, so if this read fails the method returns null even
            // though the insert has already been committed.
            return await GetById(medicalOperation.MedicalOperationId, clinicId, doctorUserId);
        }
        catch (Exception ex)
        {
            await transaction.RollbackAsync();
            await LogError(ex, model);
            return null;
        }
    }
    public async Task<bool> Delete(int id, int clinicId, string doctorUserId)
    {
        await using var transaction = await db.Database.BeginTransactionAsync();

        try
        {
            var medicalOperation = await db.MedicalOperations.FirstOrDefaultAsync(m => m.MedicalOperationId == id && m.ClinicId == clinicId) ?? throw new Exception("Medical Operation Not Found");

            // Follow-up rows are marked for removal in the same change set as the operation, so
            // the single SaveChanges below deletes both or, on failure, neither.
            var list = await db.Set<T1>()
                .Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id)
                .ToListAsync();

            if (list != null && list.Count > 0)
            {
                db.Set<T1>().RemoveRange(list);
            }

            db.MedicalOperations.Remove(medicalOperation);

            await db.SaveChangesAsync();

            await transaction.CommitAsync();

            return true;
        }
        catch (Exception ex)
        {
            // Any failure, including the not-found case, rolls back the transaction and reports
            // false.
            await transaction.RollbackAsync();
            await LogError(ex, id);
            return false;
        }
    }
}
