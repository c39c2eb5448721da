/*
 * Reads, creates and deletes a medical operation together with one extended record (T1) and its
 * followup rows (T3), and returns them combined as a view model (T2) that carries the operation,
 * its patient files and T4 followup items. The same operation id is the key in MedicalOperations,
 * T1, T3 and PatientFiles, and clinicId scopes the T1, T3 and file queries. Insert writes the
 * operation first, then the extended record linked to it, then each followup, all under one
 * transaction, and finally re-reads the result through the public GetById. Every public method
 * catches its own exceptions, logs them through LogError and returns null or false instead of
 * throwing.
 */
using Chronicle.Services;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusModel;
using HealthyPlusModel.Interface;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.PatientSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace DoctorService.MedicalOperationSection
{
    public class BaseMedicalExtendedFollowupService<T1, T2, T3, T4> : BaseMedicalService, IBaseService
        where T1 : class, IClinicInterface, IMedicalOperationInterface, IUserOperationInterface
        where T2 : class, ICodeInterface, IMedicalExtendedFollowupInterface<T4>
        where T3 : class, IClinicInterface, IMedicalOperationInterface, IUserOperationInterface
        where T4 : class
    {
        public BaseMedicalExtendedFollowupService(
            HealthyPlusContext context,
            IExternalApiLoggingService externalLogService,
            AutoMapper.IMapper mapper,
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
        }
        /// <summary>
        /// The id is the medical operation's id, not the T1 key; a result of null means either no
        /// data or an error.
        /// </summary>
        public async Task<T2> GetById(int id, int clinicId, string doctorUserId)
        {
            try
            {
                // The extended entity is found by its MedicalOperationId, so one id is looked up
                // in both tables.
                T1 entity = await GetById(id, clinicId) ?? throw new Exception("Extended Medical Operation With Id " + id + " Not Found");

                // This lookup has no clinic filter; only the T1 lookup above checks the clinic,
                // and it throws before this line runs when the clinic differs.
                MedicalOperation medicalOperation = await db.MedicalOperations.FirstOrDefaultAsync(s => s.MedicalOperationId == id) ?? throw new Exception("Medical Operation With Id " + id + " Not Found");

                T2 model = Mapper.Map<T2>(entity);
                model.MedicalOperation = Mapper.Map<MedicalOperationViewModel>(medicalOperation);

                // Only name, id and code are projected, so file contents are not loaded with the
                // model.
                var patientFiles = await db.PatientFiles
                    .Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id)
                    .Select(s => new
                    {
                        s.Name,
                        s.PatientFileId,
                        s.Code
                    })
                    .ToListAsync();

                model.PatientFiles = patientFiles;

                List<T3> followups = await db.Set<T3>().Where(s => s.ClinicId == clinicId && s.MedicalOperationId == id).ToListAsync();
                model.Followup = Mapper.Map<List<T4>>(followups);
                return model;
            }
            catch (Exception ex)
            {
                await LogError(ex, id);
                // Because T2 is a class, default is null, so callers cannot tell a missing row
                // from a failure.
                return default;
            }
        }
        public async Task<T2> Insert(T2 model, int clinicId, string doctorUserId)
        {
            // The catch block rolls back this transaction, so writes saved through db after this
            // point are undone if any step fails.
            using var transaction = db.Database.BeginTransaction();
            try
            {
                MedicalOperation medicalOperation = await InsertMedicalOperation(model.MedicalOperation, type, clinicId, doctorUserId);

                T1 entity = Mapper.Map<T1>(model);
                // Set4C runs on both the extended record and each followup, with the same clinic
                // and user ids.
                entity = await Set4C(entity, clinicId, doctorUserId);
                entity.MedicalOperation = medicalOperation;
                // Both the navigation and the foreign key point at the new operation, so the link
                // holds whichever one EF Core uses.
                entity.MedicalOperationId = medicalOperation.MedicalOperationId;
                await db.Set<T1>().AddAsync(entity);
                await db.SaveChangesAsync();
                // A null or empty followup list is skipped, and the extended record is kept on its
                // own.
                if (model.Followup != null && model.Followup.Count > 0)
                {
                    foreach (var item in model.Followup)
                    {
                        T3 followup = Mapper.Map<T3>(item);
                        followup = await Set4C(followup, clinicId, doctorUserId);
                        followup.MedicalOperationId = medicalOperation.MedicalOperationId;
                        await db.Set<T3>().AddAsync(followup);
                        // Each followup is saved separately, but all of them fall under the one
                        // commit below.
                        await db.SaveChangesAsync();
                    }
                }
                await transaction.CommitAsync();
                // The result is re-read after commit; if that read fails, null is returned even
                // though the rows were committed.
                return await GetById(medicalOperation.MedicalOperationId, clinicId, doctorUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, model);
                return default;
            }
        }
        public async Task<bool> Delete(int id, int clinicId, string doctorUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                var entity = await GetById(id, clinicId);
                var medicalOperation = await db.MedicalOperations.FirstOrDefaultAsync(s => s.MedicalOperationId == id);
                if (entity == null || medicalOperation == null)
                {
                    throw new Exception("Data Not Found");
                }

                // All three removals are only marked here and are written together by the single
                // SaveChangesAsync below.
                var followups = await db.Set<T3>().Where(f => f.MedicalOperationId == id && f.ClinicId == clinicId).ToListAsync();
                db.Set<T3>().RemoveRange(followups);

                db.Set<T1>().Remove(entity);
                db.MedicalOperations.Remove(medicalOperation);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, id);
                return false;
            }
        }
        /// <summary>
        /// Builds x =&gt; x.name == value; for example, ("MedicalOperationId", 5) gives x =&gt;
        /// x.MedicalOperationId == 5. Expression.Equal throws if the value's runtime type does not
        /// fit the property type.
        /// </summary>
        private static Expression<Func<T1, bool>> BuildCondition(string name, object value)
        {
            var parameter = Expression.Parameter(typeof(T1), "x");
            var property = Expression.Property(parameter, name);
            var constant = Expression.Constant(value);
            var equal = Expression.Equal(property, constant);
            return Expression.Lambda<Func<T1, bool>>(equal, parameter);
        }
        private async Task<T1> GetById(int id, int clinicId)
        {
            // The id is the medical operation's: the extended entity has its own key, so it is
            // found by its MedicalOperationId.
            var item = await db.Set<T1>().FirstOrDefaultAsync(BuildCondition("MedicalOperationId", id));
            // A row that belongs to another clinic is reported as null, the same as no row.
            if (item == null || item.ClinicId != clinicId)
            {
                return null;
            }
            return item;
        }
    }
}
