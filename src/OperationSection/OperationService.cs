/*
 * Serves a clinic's operations in three ways: a capped list of the newest records, a search handed
 * off to the operation helper, and a term lookup that can force specific ids into its result. Data
 * comes from the BaseService database context, and results are either mapped through AutoMapper or
 * projected to anonymous objects. Both search methods catch any exception, log it together with
 * their input through LogError, and return null, so callers must treat null as failure.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCommonHelper.OperationSection;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.OperationSection;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace DoctorService.OperationSection
{
    public class OperationService : BaseService, IOperationService
    {
        private IOperationCommonHelper operationHelper;
        #region constructors
        public OperationService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper, IOperationCommonHelper operationCommonHelper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {
            operationHelper = operationCommonHelper;
        }
        #endregion

        #region operations default 
        public async Task<List<OperationViewModel>> GetAll(int clinicId, string doctorUserId)
        {
            #region Get Data
            // Takes the newest 500 by CreatedDate. There is no IsActive filter, so inactive
            // operations are included.
            var result = await db.Operations
               .Where(s => s.ClinicId == clinicId)
               .OrderByDescending(s => s.CreatedDate)
               .Take(500)
               .ToListAsync();
           
            return Mapper.Map<List<OperationViewModel>>(result);
            #endregion
        }
        #endregion


        #region search 
        public async Task<SearchResponseViewModel> Search(OperationSearchModel model, int clinicId, string clinicUserId)
        {
            try
            {
                return await operationHelper.Search(model, clinicId);
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                return null;
            }
        }
        #endregion

        #region search by term 
        public async Task<object> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId)
        {
            try
            {
                #region get ids list data

                // ids stays null when includeIds is null or empty, which skips the union below.
                // For example, "3,7" gives [3, 7], while "3,,7" makes Int32.Parse throw and ends
                // in the catch returning null.
                int[] ids = null;
                if (!string.IsNullOrEmpty(includeIds))
                {
                    ids = includeIds.Split(',').Select(Int32.Parse).ToArray();
                }
                #endregion

                #region Search
                // Lower-casing here matches the ToLower on Name, so the name test ignores case. A
                // null or empty term matches every active operation of the clinic.
                term = term?.ToLower();

                // The query stays deferred and returns at most 20 active matches ordered by name,
                // read without change tracking.
                var defaultOperations = db
                    .Operations
                    .Include(s => s.ClinicBranchOperation)
                    .Include(s => s.OperationDrug)
                    .Where(s =>
                    s.ClinicId == clinicId &&
                    s.IsActive &&
                    (
                    string.IsNullOrEmpty(term) ||
                    (
                    s.Name.ToLower().Contains(term) ||
                    s.Code.ToString().Contains(term)
                    )
                    ))
                    .OrderBy(s => s.Name)
                    .Take(20)
                    .AsNoTracking();

                if (ids != null)
                {
                    // Requested ids are added regardless of IsActive or the term, so they come
                    // back even when inactive, unmatched, or beyond the first 20. Union drops rows
                    // present in both sets.
                    defaultOperations = defaultOperations.Union(
                       db.Operations
                       .Include(s => s.ClinicBranchOperation)
                       .Include(s => s.OperationDrug)
                       .Where(s =>
                       s.ClinicId == clinicId &&
                       ids.Contains(s.OperationId))
                       .AsNoTracking());
                }
                // The projection keeps only the listed fields. Distinct runs in memory on the
                // anonymous objects, which compare by value.
                return (await defaultOperations
                    .Select(s => new
                    {
                        operationId = s.OperationId,
                        operationCategoryId = s.OperationCategoryId,
                        operationTypeId = s.OperationTypeId,
                        code = s.Code,
                        cost = s.Cost,
                        name = s.Name,
                        isActive = s.IsActive,
                        isLock = s.IsLock

                    }).ToListAsync()).Distinct();
                #endregion
            }
            catch (Exception ex)
            {
                await LogError(ex, term);
                return null;
            }
        }
        #endregion
    }
}
