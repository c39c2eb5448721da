/*
 * Declares the doctor user account operations: credential validation, saving, reading and removing
 * refresh tokens, password and photo changes, and lookups of profiles, clinics and clinic
 * configuration.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DoctorModel.MedicalStaffSection;
using HealthyPlusCore.Models.ClinicSection;
using HealthyPlusCore.Models.Security;
using HealthyPlusModel.MedicalStaffSection;

namespace DoctorService.MedicalStaffSection
{
    public interface IDoctorUserService
    {
        Task<IsValidUserModel> IsValidUser(string username, string password);

        /// <summary>
        /// The refresh token calls return an int, while GetRefreshToken returns a model for a token
        /// string.
        /// </summary>
        Task<int> SaveRefreshToken(DoctorRefreshToken refresh);

        Task<GetRefreshTokenModel> GetRefreshToken(string token);

        Task<int> RemoveRefreshToken(string token);

        Task<int> ChangePassword(ChangePassword model, int clinicId, string userId);

        Task<ClinicViewModel> GetClinicById(int clinicId);

        Task<object> SearchByTerm(string term, string includeIds, int clinicId, string doctorUserId);

        Task<object> GetClinicConfigration(int clinicId);

        Task<object> GetById(int doctorId, int clinicId, string doctorUserId);


        Task<DoctorUserViewModel> GetLoginProfile(DoctorUser user);

        /// <summary>
        /// This returns enum values rather than view models, and takes only the doctor user id, not
        /// a clinic id.
        /// </summary>
        Task<List<HealthyPlusCore.Enums.Table.MedicalOperationTypeEnum>> GetDoctorMedicalOperationType(string doctorUserId);


        Task<bool> UpdatePhoto(UpdateUserPhotoModel model, int clinicId, string userId);

    }
}
