/*
 * Returns the devices of one clinic as view models, read from the inherited database context and
 * mapped through AutoMapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCore.Models.DeviceSection;
using HealthyPlusModel;
using HealthyPlusModel.DeviceSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.DeviceSection
{
    public class DeviceService : BaseService, IDeviceService
    {
        public DeviceService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {

        }

        public async Task<List<DeviceViewModel>> GetAll(int clinicId)
        {
            // Take(500) caps the result at 500 rows. The query has no ordering, so when a clinic
            // has more devices, the database decides which rows are kept.
            var data = await db.Devices.Where(s => s.ClinicId == clinicId).Take(500).ToListAsync();
            return Mapper.Map<List<DeviceViewModel>>(data);
        }
    }
}
