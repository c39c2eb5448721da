/*
 * Reads one clinic's record and its configuration rows from the database context inherited from
 * BaseService.
 */
using System;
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
    public class ClinicService : BaseService, IClinicService
    {
        public ClinicService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {

        }

        public async Task<ClinicViewModel> GetById(int clinicId)
        {
            var data = await db.Clinics.Where(s => s.ClinicId == clinicId).FirstOrDefaultAsync();
            // FirstOrDefaultAsync yields null when no clinic has this id. In that case the method
            // returns null instead of mapping.
            if(data != null)
            {
                return Mapper.Map<ClinicViewModel>(data);
            }
            return null;
        }

        /// <summary>
        /// Only Json and TypeId are projected into anonymous objects, so the caller gets a list of
        /// Json/TypeId pairs typed as object. A clinic with no configuration rows gives an empty
        /// list.
        /// </summary>
        public async Task<object> GetConfig(int clinicId)
        {
            var data = await db.ClinicConfigs.Where(s => s.ClinicId == clinicId).Select(s => new
            {
                Json = s.Json,
                TypeId = s.TypeId,
            }).ToListAsync();
            return data;
        }
    }
}
