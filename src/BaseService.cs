/*
 * Base for doctor-side services: it holds the AutoMapper instance and resolves doctor-user ids to
 * doctor records through the shared context.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCommonHelper;
using HealthyPlusCore.Models.ClinicSection.ClinicConfig;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using HealthyPlusCore.Enums;

namespace DoctorService
{
    public  class BaseService : BaseCommonHelper, IBaseService
    {
        protected readonly IMapper Mapper;
        public BaseService(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IMapper mapper, IErrorLoggingService errorLogger,
           IHttpContextAccessor httpContextAccessor) : base(context
            , externalLogService, errorLogger, httpContextAccessor)
        {
            this.Mapper = mapper;
        }
        /// <summary>
        /// The clinic setting is checked first, so when the clinic's DoctorConfig has
        /// ShowPatientNumber off, the result is false without loading the doctor. Otherwise the
        /// doctor's own flag decides, and an unknown doctor user id throws.
        /// </summary>
        public async Task<bool> CheckEnableDoctorToShowPatientNumber(string doctorUserId, int clinicId)
        {
            DoctorConfig? doctorConfig = await ClinicConfig<DoctorConfig>(clinicId, ClinicConfigTypeEnum.DoctorConfig);
            if (!doctorConfig.ShowPatientNumber)
            {
                return false;
            }
            var doctor = await db.DoctorUsers.FirstOrDefaultAsync(s => s.Id == doctorUserId) ?? throw new Exception($"Doctor user with Id {doctorUserId} Not Found");
            return doctor.EnableDoctorToShowPatientNumber;
        }
        public async Task<int> GetDoctorId(string doctorUserId)
        {
            // Translates the login user id into the DoctorId of the linked doctor; an unknown id
            // throws instead of returning a default.
            var doctor = await db.DoctorUsers.FirstOrDefaultAsync(s => s.Id == doctorUserId) ?? throw new Exception($"Wrong Doctor User Id");
            return doctor.DoctorId;
        }
    }
}
