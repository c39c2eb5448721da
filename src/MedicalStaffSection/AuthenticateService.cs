/*
 * Issues a signed JWT access token and a stored refresh token for a doctor user. The user is
 * either checked by username and password or taken as an already loaded user. Both public entry
 * points fill an IsAuthenticatedModel and pass it to AuthenticatedCore. That method checks, in
 * order, the signing secret, the clinic, its branches, its configuration and the doctor's medical
 * operation types, and returns early with a Message on the first failure. Only when every check
 * passes and the refresh token is saved does it set IsAuthenticated and attach the token, profile
 * and clinic data.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using AutoMapper;
using System.Threading.Tasks;
using Chronicle.Services;
using DoctorModel;
using DoctorModel.MedicalStaffSection;
using HealthyPlusCommonHelper;
using HealthyPlusCore.Models.Security;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using AutoMapper.Configuration;
using DoctorService.ClinicSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Helpers;
using RefreshTokenDto = HealthyPlusCore.Models.Security.RefreshTokenDto;

namespace DoctorService.MedicalStaffSection
{
    public class AuthenticateService : IAuthenticateService
    {
        #region property
        /// <summary>
        /// Token settings are read once from options; AddDays takes AccessExpiration and
        /// RefreshExpiration, so both are counts of days.
        /// </summary>
        private readonly TokenManagement tokenManagement; 
        private IDoctorUserService doctorService;
        private IMapper _mapper;
        private readonly IUserInterfaceService _userInterfaceService;
        private readonly IClinicBranchService _clinicBranchService;
        #endregion

        public AuthenticateService(
            IDoctorUserService doctorService, IOptions<TokenManagement> tokenManagement, IMapper mapper,
            IUserInterfaceService userInterfaceService, IClinicBranchService clinicBranchService)
        {
            this.doctorService = doctorService;
            _mapper = mapper;
            this._userInterfaceService = userInterfaceService;
            this._clinicBranchService = clinicBranchService;
            this.tokenManagement = tokenManagement.Value; 
        }

        /// <summary>
        /// If either credential is null or empty, or the user check fails or gives no UserId, the
        /// model comes back without a token or a Message.
        /// </summary>
        public async Task<IsAuthenticatedModel> IsAuthenticated(TokenRequest request)
        {
            var isAuthenticatedModel = new IsAuthenticatedModel();

            if (string.IsNullOrEmpty(request.Username) || string.IsNullOrEmpty(request.Password))
            {
                return isAuthenticatedModel;
            }

            var validUser = await this.doctorService.IsValidUser(request.Username, request.Password);

            if (!validUser.IsValidUser || string.IsNullOrEmpty(validUser.UserId))
            {

                return isAuthenticatedModel;

            }

            isAuthenticatedModel.IsValidUserModel = validUser;

            return await AuthenticatedCore(isAuthenticatedModel);
        }

        /// <summary>
        /// The passed user is marked valid without any password check and gets its login profile
        /// loaded before the same core flow runs.
        /// </summary>
        public async Task<IsAuthenticatedModel> IsAuthenticated(DoctorUser user)
        {
            var isAuthenticatedModel = new IsAuthenticatedModel();

            isAuthenticatedModel.IsValidUserModel = new IsValidUserModel
            {
                UserId = user.Id,
                IsValidUser = true,
                User = await doctorService.GetLoginProfile(user),
                ClinicId = user.ClinicId
            };

            return await AuthenticatedCore(isAuthenticatedModel);
        }

        /// <summary>
        /// Each failed check sets a Message and returns at once, so later lookups and token saving
        /// never happen for that call.
        /// </summary>
        private async Task<IsAuthenticatedModel> AuthenticatedCore(IsAuthenticatedModel model)
        {
            if (tokenManagement.Secret == null)
            {
                model.Message = "Secret key is not configured.";
                return model;
            }

           await  _userInterfaceService.Check(model.IsValidUserModel.ClinicId);


            // Retrieve clinic and validate its existence and activation status
            var clinic = await doctorService.GetClinicById(model.IsValidUserModel.ClinicId);
            if (clinic == null || !clinic.IsActive)
            {
                model.Message = "Clinic is not active or does not exist.";
                return model;
            }

            // Retrieve branches and validate their existence
            var branches = await _clinicBranchService.GetAll(model.IsValidUserModel.ClinicId);
            // Only a null result stops the login; an empty branch list still passes.
            if (branches == null)
            {
                model.Message = "No branches found for this clinic.";
                return model;
            }

            // Retrieve clinic configuration and validate its existence
            var config = await doctorService.GetClinicConfigration(model.IsValidUserModel.ClinicId);
            if (config == null)
            {
                model.Message = "Clinic configuration is not available.";
                return model;
            }

            // Retrieve doctor operation types and validate their existence
            var docMedicalOperation = await doctorService.GetDoctorMedicalOperationType(model.IsValidUserModel.UserId);
            // A null list and an empty list both count as no operation types and end the login.
            if (docMedicalOperation == null || docMedicalOperation.Count == 0)
            {
                model.Message = "Doctor does not have any medical operation types assigned.";
                return model;
            }

            // The refresh token is saved before any access token is built; a negative save result
            // returns the model with no Message and no token.
            var refresh = BuildRefreshToken(model.IsValidUserModel.UserId);
            var result = await doctorService.SaveRefreshToken(refresh);
            if (result < 0)
                return model;

            // With AccessExpiration 7, Expiration lands seven days from now. The JWT's own expiry
            // calls UtcNow again, so the two can differ slightly.
            var expires = DateTime.UtcNow.AddDays(tokenManagement.AccessExpiration);
            // Consumers read the user id from the NameIdentifier claim and the clinic from the
            // custom "ClinicId" claim.
            var claims = new[]
            {
                new Claim(ClaimTypes.NameIdentifier, model.IsValidUserModel.UserId), // Standardized claim
                new Claim("ClinicId", model.IsValidUserModel.ClinicId.ToString()) // Add ClinicId claim
            };

            // The key is the UTF-8 bytes of Secret, so any service that validates these tokens
            // needs the same secret and HMAC-SHA256.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(tokenManagement.Secret));
            var signingCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var token = new JwtSecurityToken(
                issuer: tokenManagement.Issuer,
                claims: claims,
                expires: DateTime.UtcNow.AddDays(tokenManagement.AccessExpiration),
                signingCredentials: signingCredentials
            );

            model.IsAuthenticated = true;
            // Profile is a direct cast, so a User that is not a DoctorUserViewModel throws
            // InvalidCastException here.
            model.AccessToken = new DoctorAccessToken
            {
                Token = new JwtSecurityTokenHandler().WriteToken(token),
                Expiration = expires,
                Refresh = _mapper.Map<RefreshTokenDto>(refresh),
                Profile = (DoctorUserViewModel)model.IsValidUserModel.User,
                DoctorMedicalOperationTypes = docMedicalOperation,
                Config = config,
                Branches = branches,
                ClinicName = clinic.Name
            };

            return model;
        }

        

        /// <summary>
        /// Token is a hash of a fresh GUID string and Id is a separate GUID. ExpiresUtc is
        /// RefreshExpiration days after IssuedUtc.
        /// </summary>
        private DoctorRefreshToken BuildRefreshToken(string userId)
        {
            return new DoctorRefreshToken
            {
                DoctorId = userId,
                Token = IdentityHelper.HashPassword(Guid.NewGuid().ToString()),
                ExpiresUtc = DateTime.UtcNow.AddDays(this.tokenManagement.RefreshExpiration),
                IssuedUtc = DateTime.UtcNow,
                Id = Guid.NewGuid().ToString()
            };
        }
    }
}
