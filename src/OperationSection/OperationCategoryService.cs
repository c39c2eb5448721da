/*
 * Reads a clinic's operation categories from the database context inherited from BaseService and
 * maps them to view models with the injected AutoMapper instance. The constructor only forwards
 * its dependencies to BaseService, and the single query method uses no other state.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using HealthyPlusModel;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.OperationSection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Chronicle.Services;
using Microsoft.Extensions.Options;
using HealthyPlusModel.OperationSection;

namespace DoctorService.OperationSection
{
    public class OperationCategoryService : BaseService, IOperationCategoryService
    {
        #region constructors
        public OperationCategoryService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        { }
        #endregion

        #region operation categories default 
        public async Task<List<OperationCategoryViewModel>> GetAll(int clinicId, string doctorUserId)
        {
            // Only the 500 most recently created categories are returned. A clinic with no
            // categories yields an empty list, not null.
            var result = await db.OperationCategories
               .Where(s => s.ClinicId == clinicId)
               .OrderByDescending(s => s.CreatedDate)
               .Take(500)
               .ToListAsync();
            return Mapper.Map<List<OperationCategoryViewModel>>(result);
        }
        #endregion
    }
}
