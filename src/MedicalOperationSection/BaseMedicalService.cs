using AutoMapper;
using Chronicle.Services;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.SystemSection;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.MedicalOperationSection
{
    /// <summary>
    /// Shared insert and edit path for medical operations; fills in a missing doctor and decides
    /// whether a doctor or a secretary acted before handing off to the common helper.
    /// </summary>
    public class BaseMedicalService : BaseService, IBaseService
    {
        IMedicalOperationCommonHelper medicalOperationCommonHelper;
        protected MedicalOperationTypeEnum type;

        public BaseMedicalService(HealthyPlusContext context, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor, IMedicalOperationCommonHelper medicalOperationCommonHelper)
            : base(context, externalLogService, mapper, errorLogger, httpContextAccessor)
        {
            this.medicalOperationCommonHelper = medicalOperationCommonHelper;
        }

        public async Task<HealthyPlusModel.MedicalOperationSection.MedicalOperation> InsertMedicalOperation(MedicalOperationViewModel model, MedicalOperationTypeEnum type, int clinicId, string doctorUserId)
        {
            var data = Mapper.Map<HealthyPlusModel.MedicalOperationSection.MedicalOperation>(model);

            // A mapped DoctorId of zero means none was given, so the doctor is looked up from the
            // acting user.
            if (data.DoctorId == 0)
                data.DoctorId = await GetDoctorId(doctorUserId);

            // Resolved after the doctor is filled in, from the acting user rather than the model,
            // so the helper records who actually performed the change.
            var userType = await ResolveUserType(doctorUserId);

            return await medicalOperationCommonHelper.InsertMedicalOperation(data, type, userType, clinicId, doctorUserId);
        }

        public async Task<HealthyPlusModel.MedicalOperationSection.MedicalOperation> EditMedicalOperation(MedicalOperationViewModel model, int clinicId, string doctorUserId)
        {
            // Edit treats both null and zero as no doctor, unlike insert, which only checks zero
            // after mapping.
            if (model.DoctorId == null || model.DoctorId == 0)
                model.DoctorId = await GetDoctorId(doctorUserId);

            var userType = await ResolveUserType(doctorUserId);
            return await medicalOperationCommonHelper.EditMedicalOperation(model, userType, clinicId, doctorUserId);
        }

        protected async Task<UserTypeEnum> ResolveUserType(string userId)
        {
            // A missing or blank user id is treated as a secretary, never a doctor.
            if (string.IsNullOrWhiteSpace(userId))
                return UserTypeEnum.Secretary;

            // Only a user id present in DoctorUsers counts as a doctor; everyone else is a
            // secretary.
            return await db.DoctorUsers.AnyAsync(s => s.Id == userId) ? UserTypeEnum.Doctor : UserTypeEnum.Secretary;
        }
    }
}
