/*
 * Lists every medical operation type by loading the whole table, without filter or paging, and
 * mapping the entities to view models through AutoMapper.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.MedicalOperationSection
{
    public class MedicalOperationTypeService : BaseService, IMedicalOperationTypeService
    {
        public MedicalOperationTypeService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {
        }

        public async Task<List<MedicalOperationTypeViewModel>> GetAll()
        {
            // The table is read fully into memory first, and the mapping happens afterwards,
            // outside the database query.
            return Mapper.Map<List<MedicalOperationTypeViewModel>>(await db.MedicalOperationTypes.ToListAsync());
        }
    }
}
