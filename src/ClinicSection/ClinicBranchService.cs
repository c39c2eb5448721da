/*
 * Loads every branch that belongs to one clinic and maps the entities to branch view models
 * through the inherited database context and mapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCore.Models.ClinicSection;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.ClinicSection
{
    public class ClinicBranchService : BaseService, IClinicBranchService
    {
        public ClinicBranchService(HealthyPlusContext context, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(context, externalLogService, mapper, errorLogger, httpContextAccessor)
        {

        }

        public async Task<List<ClinicBranchViewModel>> GetAll(int clinicId)
        {
            // Filtering on ClinicId inside the query keeps other clinics' branches out. An unknown
            // clinic id gives an empty list, not null.
            var data = await db.ClinicBranches.Where(s => s.ClinicId == clinicId).ToListAsync();
            return Mapper.Map<List<ClinicBranchViewModel>>(data);
        }
    }
}
