/*
 * Generic clinic-scoped CRUD service that loads, lists, inserts, edits and deletes T1 entities and
 * returns them mapped to T2 through AutoMapper. Reads, edits and deletes first fetch the row by
 * its primary key, whose property name is the entity type name plus "Id", and then reject rows
 * that belong to another clinic. Insert assigns a per-clinic sequential Code. Edit copies matching
 * properties from the model onto the tracked entity by reflection before saving. Public operations
 * log exceptions and return null or false instead of throwing.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCommonHelper;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Interface;
using HealthyPlusModel;
using HealthyPlusModel.Interface;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Reflection;

namespace DoctorService
{
    public class BaseBusinessService<T1, T2> : BaseService, IBaseBusinessService<T1, T2>
        where T1 : class, IClinicInterface, IUserOperationInterface
        where T2 : class, ICodeInterface
    {
        protected readonly DbSet<T1> dbSet;
        /// <summary>
        /// Name of the primary key property looked up on both T1 and T2; for example, an entity
        /// type named Drug gives DrugId. GetPKValue and BuildPKCondition both depend on it.
        /// </summary>
        public string pk;
        public readonly string TableName;
        /// <summary>
        /// Properties that Edit never copies from the model, so clinic ownership, creation audit
        /// fields and the key keep their stored values.
        /// </summary>
        public List<string> skipedProperty;
        public BaseBusinessService(HealthyPlusContext db, IExternalApiLoggingService externalLogService,
        IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
       : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {
            this.dbSet = db.Set<T1>();
            TableName = typeof(T1).Name;
            pk = TableName + "Id";
            skipedProperty = ["ClinicId", "CreatedDate", "CreatedId", pk];
        }
        /// <summary>
        /// Filters by primary key in the query and checks the clinic afterwards, so a row from
        /// another clinic comes back as null, the same as a missing row.
        /// </summary>
        protected async Task<T1> GetById(int id, int clinicId)
        {
            var item = await dbSet.FirstOrDefaultAsync(BuildPKCondition(id));
            if (item is null || item.ClinicId != clinicId) return null;
            return item;
        }
        /// <summary>
        /// Builds x =&gt; x.&lt;name&gt; == value for EF queries. Expression.Property throws if T1
        /// has no property with that name, and Expression.Equal needs the constant's type to match
        /// the property type, which is why BuildPKCondition passes an int.
        /// </summary>
        static Expression<Func<T1, bool>> BuildCondition(string name, object value)
        {
            var parameter = Expression.Parameter(typeof(T1), "x");
            var property = Expression.Property(parameter, name);
            var constant = Expression.Constant(value);
            var equality = Expression.Equal(property, constant);
            return Expression.Lambda<Func<T1, bool>>(equality, parameter);
        }
        protected Expression<Func<T1, bool>> BuildPKCondition(int id)
        {
            return BuildCondition(pk, id);
        }
        /// <summary>
        /// Reads the key from the model by reflection and parses its string form. A missing
        /// property, a null or a non-numeric value throws, and Edit's catch turns that into a
        /// logged null.
        /// </summary>
        protected int GetPKValue(T2 model)
        {
            var value = GetPropertyValue(model, pk);
            if (int.TryParse(value?.ToString(), out int result))
            {
                return result;

            }
            throw new Exception("Error in Get PK Value");
        }
        static object GetPropertyValue(T2 model, string name)
        {
            var type = model.GetType();
            var property = type?.GetProperty(name);
            return property?.GetValue(model);
        }
        /// <summary>
        /// Returns the highest Code in the clinic plus one; for example, codes 3, 7 and 41 give 42.
        /// A clinic with no rows starts at 1.
        /// </summary>
        public async Task<int> NextCode(int clinicId)
        {
            var last = await dbSet.Where(s => s.ClinicId == clinicId).OrderByDescending(s => s.Code).FirstOrDefaultAsync();
            if (last is null)
            {
                return 1;
            }
            return last.Code + 1;
        }
        /// <summary>
        /// The default keeps codes server-assigned. Subclasses may override this per clinic so that
        /// Insert and Edit honour the Code sent in the model.
        /// </summary>
        public virtual bool EnableCodeEdit(int clinicId)
        {
            return false;
        }
        public virtual async Task<List<T2>> GetAll(int clinicId, string doctorUserId)
        {
            try
            {
                // Returns at most the 500 most recently created rows of the clinic, untracked
                // because they are only mapped.
                var items = await dbSet.Where(s => s.ClinicId == clinicId)
                    .OrderByDescending(s => s.CreatedDate).AsNoTracking().Take(500).ToListAsync();
                return Mapper.Map<List<T2>>(items);
            }
            catch (Exception ex)
            {
                await LogError(ex);
                return null;
            }
        }
        public virtual async Task<T2> GetById(int id, int clinicId, string doctorUserId)
        {
            try
            {
                var item = await GetById(id, clinicId);
                return item is null ? null : Mapper.Map<T2>(item);
            }
            catch (Exception ex)
            {
                await LogError(ex, id);
                return null;
            }
        }
        public virtual async Task<T2> Insert(T2 model, int clinicId, string doctorUserId)
        {
            try
            {
                var item = Mapper.Map<T1>(model);
                // With code editing enabled, a supplied Code is kept and only a missing one is
                // generated; otherwise any value from the model is replaced.
                var code = EnableCodeEdit(clinicId) ? model.Code ?? await NextCode(clinicId) : await NextCode(clinicId);
                item.Code = code;
                // Ownership and creation audit fields come from the caller's arguments, not from
                // the model.
                item.ClinicId = clinicId;
                item.CreatedId = doctorUserId;
                item.CreatedDate = DateTime.UtcNow;
                await dbSet.AddAsync(item);
                await db.SaveChangesAsync();
                // Mapped back after saving, so the returned model reflects the stored entity,
                // including the values set above.
                model = Mapper.Map<T2>(item);
                return model;
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                return null;
            }
        }
        public virtual async Task<T2> Edit(T2 model, int clinicId, string doctorUserId)
        {
            try
            {
                // Loads the tracked entity by the model's key within this clinic; a foreign or
                // missing row ends the edit with null.
                var data = await FoundValidation(model, clinicId);
                if (data is null) return null;

                data.ModifiedId = doctorUserId;
                data.ModifiedDate = DateTime.UtcNow;

                // "Code" is skipped for this call only when the clinic may not edit codes.
                var skiped = EnableCodeEdit(clinicId) ? skipedProperty : [.. skipedProperty, "Code"];
                // A model without a Code is refused with null, and SaveChanges has not run at that
                // point.
                if (model.Code is null)
                {
                    return null;
                }
                var type = model.GetType();
                var property = type.GetProperties();
                // Copies each model property whose name is not skipped onto the entity. Names with
                // no matching entity property are passed over by the null-conditional calls, and
                // null values are copied as well.
                foreach (var item in property)
                {
                    string name = item.Name;
                    if (!skiped.Contains(name))
                    {
                        object value = model.GetType()?.GetProperty(name)?.GetValue(model);
                        data.GetType()?.GetProperty(name)?.SetValue(data, value);
                    }
                }
                await db.SaveChangesAsync();
                model = Mapper.Map<T2>(data);
                return model;
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                return null;
            }
        }

        public virtual async Task<bool> Delete(int id, int clinicId, string doctorUserId)
        {
            try
            {
                // Uses the clinic-checked lookup, so deleting another clinic's row returns false,
                // the same as a missing row.
                var item = await GetById(id,clinicId);
                if (item is null) return false;
                dbSet.Remove(item);
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                await LogError(ex, id);
                return false;
            }
        }
        /// <summary>
        /// Used by Edit to combine key extraction with the clinic-checked lookup, returning the
        /// tracked entity or null.
        /// </summary>
        public async Task<T1> FoundValidation(T2 model, int clinicId)
        {
            int id = GetPKValue(model);
            return await GetById(id, clinicId);
        }
    }
}
