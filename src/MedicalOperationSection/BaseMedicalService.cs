/*
 * Inserts and edits medical operations for a clinic: it fills in a missing doctor, works out
 * whether the acting user is a doctor or a secretary, then hands the record to the common
 * medical-operation helper, which does the saving. Both public methods follow the same order: fill
 * a missing DoctorId from the user id, resolve the user type, then delegate. A protected helper
 * finds a doctor's id by matching a Doctor property, named at run time, against the user id. It
 * builds that match as an expression so the database runs the filter.
 */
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
using HealthyPlusModel.MedicalStaffSection;
using System.Linq.Expressions;

namespace DoctorService.MedicalOperationSection
{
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

            // The check runs on the mapped entity, where an unset doctor shows as 0. The edit path
            // checks the view model instead, where the value may also be null.
            if (data.DoctorId == 0)
                data.DoctorId = await GetDoctorId(doctorUserId);

            var userType = await ResolveUserType(doctorUserId);

            return await medicalOperationCommonHelper.InsertMedicalOperation(data, type, userType, clinicId, doctorUserId);
        }

        public async Task<HealthyPlusModel.MedicalOperationSection.MedicalOperation> EditMedicalOperation(MedicalOperationViewModel model, int clinicId, string doctorUserId)
        {
            if (model.DoctorId == null || model.DoctorId == 0)
                model.DoctorId = await GetDoctorId(doctorUserId);

            var userType = await ResolveUserType(doctorUserId);
            return await medicalOperationCommonHelper.EditMedicalOperation(model, userType, clinicId, doctorUserId);
        }

        /// <summary>
        /// A user counts as a doctor only if its id is in DoctorUsers. A blank or whitespace id, or
        /// any id not found there, falls back to Secretary without a query for the blank case.
        /// </summary>
        protected async Task<UserTypeEnum> ResolveUserType(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
                return UserTypeEnum.Secretary;

            return await db.DoctorUsers.AnyAsync(s => s.Id == userId) ? UserTypeEnum.Doctor : UserTypeEnum.Secretary;
        }

        protected async Task<int?> TryResolveDoctorIdByProperty(string propertyName, string doctorUserId)
        {
            // A property name that Doctor does not have yields null before any database call is
            // made.
            var property = typeof(Doctor).GetProperty(propertyName);
            if (property == null)
            {
                return null;
            }

            var parameter = Expression.Parameter(typeof(Doctor), "s");
            var propertyAccess = Expression.PropertyOrField(parameter, propertyName);
            // The constant is typed to the property so Expression.Equal compares matching types.
            // Expression.Constant throws if doctorUserId cannot be held by that property type.
            var userIdConstant = Expression.Constant(doctorUserId, property.PropertyType);
            var body = Expression.Equal(propertyAccess, userIdConstant);
            var lambda = Expression.Lambda<Func<Doctor, bool>>(body, parameter);

            // The lambda is translated into the database query, so the match runs server-side.
            // FirstOrDefaultAsync gives the default value when no doctor matches.
            return await db.Doctors
                .Where(lambda)
                .Select(s => s.DoctorId)
                .FirstOrDefaultAsync();
        }
    }
}
