/*
 * Returns one clinic's drug companies as view models, read from the inherited database context and
 * mapped through AutoMapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Chronicle.Services;
using DoctorModel.DrugSection;
using HealthyPlusModel;
using HealthyPlusModel.DrugSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;


namespace DoctorService.DrugSection
{
    public class DrugCompanyService : BaseService, IDrugCompanyService
    {
        public DrugCompanyService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {

        }

        public async Task<List<DrugCompanyViewModel>> GetAll(int clinicId)
        {
            // Take(500) caps the result at 500 rows. The query has no ordering, so when a clinic
            // has more, the database picks which companies are returned.
            var data = await db.DrugCompanies.Where(s => s.ClinicId == clinicId).Take(500).ToListAsync();
            return Mapper.Map<List<DrugCompanyViewModel>>(data);
        }
    }
}
