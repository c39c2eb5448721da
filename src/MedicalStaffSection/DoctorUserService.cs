/*
 * Manages doctor user accounts through the shared EF Core context `db` from BaseService: login
 * checks, login profiles, refresh tokens, password changes and read-only lookups of doctors,
 * clinics, clinic configs and operation types. Each write method calls SaveChangesAsync itself, so
 * every call commits its own changes. Login and token refresh both check the EnableLogin flag of
 * the clinic's DoctorConfig. A token stored by SaveRefreshToken is deleted when GetRefreshToken
 * reads it, so each token can be redeemed once, and ChangePassword deletes all of a user's tokens.
 */
using AutoMapper;
using Chronicle.Services;
using DoctorModel.MedicalStaffSection;
using HealthyPlusCommonHelper.MedicalStaffSection;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Helpers;
using HealthyPlusCore.Models.ClinicSection;
using HealthyPlusCore.Models.ClinicSection.ClinicConfig;
using HealthyPlusCore.Models.Security;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace DoctorService.MedicalStaffSection
{
    public class DoctorUserService : BaseService, IDoctorUserService
    {
        /// <summary>
        /// Search calls are passed on to this helper instead of being run against `db` here.
        /// </summary>
        IDoctorCommonHelper doctorCommonHelper;
        /// <summary>
        /// Used only to read the "MasterKey" setting during login.
        /// </summary>
        private readonly IConfiguration _configuration;

        public DoctorUserService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper,
            IDoctorCommonHelper doctorCommonHelper, IConfiguration Configuration, IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {

            this.doctorCommonHelper = doctorCommonHelper;
            _configuration = Configuration;
        }

        /// <summary>
        /// Returns a model with only default values when the user is not found, the clinic has
        /// login turned off, the user is deleted, or no credential matches. It throws
        /// InvalidOperationException if "MasterKey" is not configured, even before the user lookup.
        /// </summary>
        public async Task<IsValidUserModel> IsValidUser(string username, string password)
        {
            var masterkey = _configuration["MasterKey"] ?? throw new InvalidOperationException("Master key is not configurad"); 
            IsValidUserModel validUser = new IsValidUserModel();
            // The given name is matched against both UserName and Email, and the first matching
            // row is used.
            var user = await db.DoctorUsers.FirstOrDefaultAsync(s => s.UserName == username || s.Email == username);
            
            if (user == null || (!(await ClinicConfig<DoctorConfig>(user.ClinicId, ClinicConfigTypeEnum.DoctorConfig)).EnableLogin))
            {
                return validUser;
            }

            // Because && binds tighter than ||, the inner test reads (hash present and verifies)
            // OR master key matches. A deleted user is always rejected, but a user with an empty
            // PasswordHash can still get in with the master key.
            if (!user.IsDeleted && (!String.IsNullOrEmpty(user.PasswordHash) && IdentityHelper.VerifyHashedPassword(user.PasswordHash, password) || MatchesMasterKey(password, masterkey)))
            {
                validUser.IsValidUser = true;
                validUser.UserId = user.Id;
                // GetLoginProfile throws if the user's Doctor row is missing, so a valid login
                // with no doctor record ends in an exception rather than an invalid result.
                validUser.User = await GetLoginProfile(user);
                validUser.ClinicId = user.ClinicId;
            }

            return validUser;
        }

        /// <summary>
        /// Both strings are hashed with SHA-256 first, so FixedTimeEquals always compares two
        /// 32-byte values. The time taken then does not depend on how long the inputs are or where
        /// they first differ.
        /// </summary>
        private static bool MatchesMasterKey(string password, string masterkey)
        {
            // A null password returns false here, because Encoding.UTF8.GetBytes would throw on
            // it.
            if (password == null)
                return false;
            return CryptographicOperations.FixedTimeEquals(
                SHA256.HashData(Encoding.UTF8.GetBytes(password)),
                SHA256.HashData(Encoding.UTF8.GetBytes(masterkey)));
        }

        /// <summary>
        /// Maps the Doctor entity to the view model and then overwrites the account fields with
        /// values from the DoctorUser. Include loads the speciality rows so the final Select has
        /// data to read.
        /// </summary>
        public async Task<DoctorUserViewModel> GetLoginProfile(DoctorUser user)
        {
            Doctor doctor = await db.Doctors.Include(s => s.DoctorMedicalSpeciality).FirstOrDefaultAsync(s => s.DoctorId == user.DoctorId) ?? throw new Exception("Doctor Not Found");
            DoctorUserViewModel doctorAuth = Mapper.Map<DoctorUserViewModel>(doctor);
            doctorAuth.Email = user.Email;
            doctorAuth.EmailConfirmed = user.EmailConfirmed;
            doctorAuth.UserName = user.UserName;
            doctorAuth.Telephone = doctor.Telephone;
            doctorAuth.Mobile = doctor.Mobile;
            doctorAuth.Degree = doctor.Degree;
            doctorAuth.DoctorSpeciality = doctor.DoctorMedicalSpeciality.Select(s => s.MedicalSpeciality).ToList();
            return doctorAuth;
        }

        public async Task<int> SaveRefreshToken(DoctorRefreshToken refresh)
        {
            await db.DoctorRefreshTokens.AddAsync(refresh);
            return await db.SaveChangesAsync();
        }

        /// <summary>
        /// Reading a token also consumes it: the row is removed and saved before returning. When
        /// the clinic has login off, this returns null and leaves the token in place. An unknown
        /// token returns a model whose RefreshToken and DoctorUser are both null, not null itself.
        /// </summary>
        public async Task<GetRefreshTokenModel?> GetRefreshToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return null;
            }

            var refreshToken = await db.DoctorRefreshTokens.SingleOrDefaultAsync(t => t.Token == token);
            DoctorUser? doctor = null;
            if (refreshToken != null)
            {
                // The token's DoctorId holds a DoctorUser Id, not a Doctor id.
                doctor = await db.DoctorUsers.FirstOrDefaultAsync(s => s.Id == refreshToken.DoctorId) ?? throw new Exception("Doctor User Not Found");

                if ((!(await ClinicConfig<DoctorConfig>(doctor.ClinicId, ClinicConfigTypeEnum.DoctorConfig)).EnableLogin))
                {
                    return null;
                }

                this.db.DoctorRefreshTokens.Remove(refreshToken);
                await db.SaveChangesAsync();
            }
            
            return new GetRefreshTokenModel(){RefreshToken = refreshToken, DoctorUser = doctor} ;
        }

        /// <summary>
        /// Returns 0 for a blank or unknown token, since nothing is staged for saving. Otherwise it
        /// returns the number of rows SaveChangesAsync affected.
        /// </summary>
        public async Task<int> RemoveRefreshToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return 0;
            }
            var refreshToken = await db.DoctorRefreshTokens.SingleOrDefaultAsync(t => t.Token == token);

            if (refreshToken != null)
            {
                this.db.DoctorRefreshTokens.Remove(refreshToken);
            }

            return await db.SaveChangesAsync();
        }

        /// <summary>
        /// Returns -1 when the user is not in this clinic or the old password, stored hash or new
        /// password is empty, and -2 when the old password does not verify. On success it returns
        /// the affected-row count from a single save: for example, a hash update plus two removed
        /// tokens gives 3.
        /// </summary>
        public async Task<int> ChangePassword(ChangePassword model, int clinicId, string userId)
        {
            var doctorUser = await db.DoctorUsers.FirstOrDefaultAsync(s => s.Id == userId && s.ClinicId == clinicId);
            if (doctorUser == null || string.IsNullOrEmpty(model.OldPassword) || string.IsNullOrEmpty(doctorUser.PasswordHash) || string.IsNullOrEmpty(model.NewPassword))
                return -1;
            if (IdentityHelper.VerifyHashedPassword(doctorUser.PasswordHash, model.OldPassword))
            {
                doctorUser.PasswordHash = IdentityHelper.HashPassword(model.NewPassword);
                // Removing every refresh token of the user in the same save as the new hash means
                // old sessions cannot be refreshed after the change.
                var refreshTokenList = await db.DoctorRefreshTokens.Where(s => s.DoctorId == userId).ToListAsync();
                db.DoctorRefreshTokens.RemoveRange(refreshTokenList);
                return await db.SaveChangesAsync();
            }
            else return -2;
        }

        /// <summary>
        /// Exceptions from the helper are logged with the search term and turned into a null
        /// result.
        /// </summary>
        public async Task<object?> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId)
        {
            try
            {
                return await doctorCommonHelper.SearchByTerm(term, includeIds, clinicId, true);
            }
            catch (Exception ex)
            {
                await LogError(ex, term);
                return null;
            }
        }

        public async Task<object?> GetById(int doctorId, int clinicId, string doctorUserId)
        {
            try
            {
                // Projects to an anonymous object, so the caller gets only these fields. Null is
                // returned both when no doctor matches and when an exception is logged.
                var doctor = await db.Doctors.Include(s => s.DoctorMedicalSpeciality)
                    .Where(d => d.DoctorId == doctorId)
                    .Select(s => new
                    {
                        s.Name,
                        s.GenderId,
                        s.Degree,
                        s.Code,
                        Speciality = s.DoctorMedicalSpeciality.Select(s => s.MedicalSpeciality).ToList(),
                        s.Mobile,
                        s.Telephone,
                        s.Address,
                        s.Email,
                        s.Notes
                    })
                    .FirstOrDefaultAsync();
                return doctor;
            }
            catch (Exception ex)
            {
                await LogError(ex, doctorId);
                return null;
            }
        }

        public async Task<object?> GetClinicConfigration(int clinicId)
        {
            // Returns every config row of the clinic with its raw Json and TypeId, without parsing
            // the Json.
            return await db.ClinicConfigs.Where(s => s.ClinicId == clinicId).Select(s => new { s.Json, s.TypeId }).ToListAsync();
        }

        public async Task<ClinicViewModel?> GetClinicById(int clinicId)
        {
            var clinic = await db.Clinics.FirstOrDefaultAsync(s => s.ClinicId == clinicId);
            return clinic != null ? Mapper.Map<ClinicViewModel>(clinic) : null;
        }

        public async Task<List<MedicalOperationTypeEnum>> GetDoctorMedicalOperationType(string doctorUserId)
        {

            if (string.IsNullOrEmpty(doctorUserId))
            {
                // With no user id, every value of the enum is returned.
                return Enum.GetValues(typeof(MedicalOperationTypeEnum)).Cast<MedicalOperationTypeEnum>().ToList();
            }

            // The query goes from user to doctor, then to the doctor's specialities, then to the
            // operation types linked to each speciality. There is no Distinct, so a type linked
            // through two specialities appears twice.
            var query = from du in db.DoctorUsers
                        where du.Id == doctorUserId
                        join dms in db.DoctorMedicalSpecialities
                            on du.DoctorId equals dms.DoctorId
                        join mtms in db.MedicalOperationTypeMedicalSpecialities
                            on dms.MedicalSpeciality equals mtms.MedicalSpeciality
                        select mtms.MedicalOperationType;

            return await query.ToListAsync();
        }

        /// <summary>
        /// Stores the Base64 string unchanged. A missing user or a failed save is logged with the
        /// model and reported as false.
        /// </summary>
        public async Task<bool> UpdatePhoto(UpdateUserPhotoModel model, int clinicId, string userId)
        {
            try
            {
                var user = await db.DoctorUsers.FirstOrDefaultAsync(s => s.Id == userId && s.ClinicId == clinicId) ?? throw new Exception("Doctor User Not Found");
                user.Photo = model.PhotoBase64;
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                return false;
            }
        }
    }
}
