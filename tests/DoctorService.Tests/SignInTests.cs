/*
 * Exercises doctor sign-in, tokens and account queries against the TestDb database. Seed builds
 * one clinic with a branch, a doctor with a speciality mapped to one operation type, and his
 * account. Auth assembles AuthenticateService over a fresh DoctorUserService, with token settings
 * and the branch and interface services. The tests follow a token from sign-in through refresh,
 * sign-out and password change. They read saved rows through NewContext, so the assertions see
 * what was persisted rather than what is still tracked.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using DoctorModel.MedicalStaffSection;
using DoctorService.ClinicSection;
using DoctorService.MedicalStaffSection;
using HealthyPlusCommonHelper;
using HealthyPlusCommonHelper.MedicalStaffSection;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Helpers;
using HealthyPlusCore.Models.Security;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace DoctorService.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// HMAC-SHA256 signing keys must be at least 256 bits, so the secret is kept above 32
        /// bytes.
        /// </summary>
        private const string Secret = "a test secret that is longer than 32 bytes";
        private const string LoginEnabled = "{\"enableLogin\":true}";

        /// <summary>
        /// Clinic 1 with a branch, its doctor Salem (a gynecologist, whose speciality gives antenatal care) and his account u1 with password "pass-1".
        /// </summary>
        private static DoctorUser Seed(TestDb t, bool active = true, string config = LoginEnabled)
        {
            t.Add(new Clinic { ClinicId = 1, Name = "Nile Clinic", IsActive = active });
            t.Add(new ClinicBranch { ClinicId = 1, Name = "Main" });
            if (config != null)
            {
                // Passing null leaves the clinic without a DoctorConfig row, which the refusal
                // test relies on.
                t.Config(1, ClinicConfigTypeEnum.DoctorConfig, config);
            }
            var doctor = t.Add(new Doctor { ClinicId = 1, Code = 7, Name = "Salem", Mobile = "0791", Degree = "MD" });
            t.Add(new DoctorMedicalSpeciality { DoctorId = doctor.DoctorId, MedicalSpeciality = MedicalSpecialityEnum.Gynecology });
            t.Add(new MedicalOperationTypeMedicalSpeciality { MedicalSpeciality = MedicalSpecialityEnum.Gynecology, MedicalOperationType = MedicalOperationTypeEnum.MP_AntenatalCare });
            // The password is stored hashed with the same helper the sign-in checks against.
            var user = t.Add(new DoctorUser { Id = "u1", UserName = "salem", Email = "salem@clinic.test", PasswordHash = IdentityHelper.HashPassword("pass-1"), ClinicId = 1, DoctorId = doctor.DoctorId });
            doctor.UserId = user.Id;
            t.Db.SaveChanges();
            return user;
        }

        private static DoctorUserService Users(TestDb t)
        {
            // The master key is read from the "MasterKey" configuration entry, supplied here from
            // memory.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["MasterKey"] = "the-master-key" }).Build();
            return new DoctorUserService(t.Db, t.ExternalLog, t.Mapper, new DoctorCommonHelper(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor),
                configuration, t.ErrorLogger, t.Accessor);
        }

        private static AuthenticateService Auth(TestDb t)
        {
            // The Expiration assertion expects roughly one day ahead, so AccessExpiration 1 is
            // read here as days.
            var tokens = Options.Create(new TokenManagement { Secret = Secret, Issuer = "test", AccessExpiration = 1, RefreshExpiration = 7 });
            return new AuthenticateService(Users(t), tokens, t.Mapper, new UserInterfaceService(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor),
                new ClinicBranchService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor));
        }

        /// <summary>
        /// A property of one of the anonymous rows the services answer.
        /// </summary>
        private static T Get<T>(object item, string name)
        {
            // Services answer anonymous rows, so properties are read by reflection; a wrong name
            // throws instead of failing an assertion.
            return (T)item.GetType().GetProperty(name).GetValue(item);
        }

        private static Task<IsAuthenticatedModel> SignIn(TestDb t, string username, string password)
        {
            // Each call builds a new AuthenticateService, so nothing carries over between sign-ins
            // except the database.
            return Auth(t).IsAuthenticated(new TokenRequest { Username = username, Password = password });
        }

        [Fact]
        public async Task SignInAnswersASignedTokenAndWhatTheDoctorStartsWith()
        {
            using var t = new TestDb();
            Seed(t);

            var answer = await SignIn(t, "salem", "pass-1");

            Assert.True(answer.IsAuthenticated);
            var token = answer.AccessToken;
            // The token is checked with the same secret and issuer; the audience is not checked.
            var principal = new JwtSecurityTokenHandler().ValidateToken(token.Token, new TokenValidationParameters
            {
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Secret)),
                ValidIssuer = "test",
                ValidateAudience = false
            }, out var validated);
            Assert.Equal(SecurityAlgorithms.HmacSha256, ((JwtSecurityToken)validated).Header.Alg);
            Assert.Equal("u1", principal.FindFirst(ClaimTypes.NameIdentifier)?.Value);
            Assert.Equal("1", principal.FindFirst("ClinicId")?.Value);
            Assert.InRange(token.Expiration, DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddDays(1));
            var stored = Assert.Single(t.NewContext().DoctorRefreshTokens);
            // The refresh token is saved under the user id in the field named DoctorId.
            Assert.Equal((stored.Token, "u1"), (token.Refresh.Token, stored.DoctorId));
            Assert.Equal(("Salem", "salem", MedicalSpecialityEnum.Gynecology), (token.Profile.Name, token.Profile.UserName, Assert.Single(token.Profile.DoctorSpeciality)));
            Assert.Equal(new[] { MedicalOperationTypeEnum.MP_AntenatalCare }, token.DoctorMedicalOperationTypes);
            // Config is an untyped sequence, so it is cast for counting; only the DoctorConfig row
            // exists.
            Assert.Single((System.Collections.IEnumerable)token.Config);
            Assert.Equal("Main", Assert.Single(token.Branches).Name);
            Assert.Equal("Nile Clinic", token.ClinicName);

            // The e-mail stands for the user name, and the master key for any user's password.
            Assert.True((await SignIn(t, "salem@clinic.test", "pass-1")).IsAuthenticated);
            Assert.True((await SignIn(t, "salem", "the-master-key")).IsAuthenticated);
        }

        [Fact]
        public async Task SignInIsRefusedForWrongOrEmptyCredentialsDisabledLoginAndInactiveClinic()
        {
            using var t = new TestDb();
            var user = Seed(t, active: false, config: null);

            // Without a DoctorConfig row login is disabled, before any token is made.
            Assert.False((await SignIn(t, "salem", "pass-1")).IsAuthenticated);
            // A sign-in refused this way does not create the missing config row.
            Assert.Empty(t.Db.ClinicConfigs);

            // The clinic's settings are completed before the clinic is found inactive.
            var inactive = await Auth(t).IsAuthenticated(user);
            Assert.False(inactive.IsAuthenticated);
            Assert.Equal("Clinic is not active or does not exist.", inactive.Message);
            var added = t.NewContext().ClinicConfigs.Single();
            Assert.Equal((ClinicConfigTypeEnum.DoctorConfig, "{}"), (added.TypeId, added.Json));

            t.Db.Clinics.Single().IsActive = true;
            t.Db.ClinicConfigs.Single().Json = LoginEnabled;
            t.Db.SaveChanges();
            foreach (var (username, password) in new[] { ("salem", "wrong"), ("", "pass-1"), ("salem", ""), ("nobody", "pass-1") })
            {
                var answer = await SignIn(t, username, password);
                Assert.False(answer.IsAuthenticated);
                // Wrong, empty or unknown credentials are refused without a message.
                Assert.Null(answer.Message);
            }
            // A doctor whose specialities give no operation types is refused.
            t.Db.MedicalOperationTypeMedicalSpecialities.RemoveRange(t.Db.MedicalOperationTypeMedicalSpecialities);
            t.Db.SaveChanges();
            Assert.Equal("Doctor does not have any medical operation types assigned.", (await SignIn(t, "salem", "pass-1")).Message);
            // The refused sign-in stores no refresh token.
            Assert.Empty(t.Db.DoctorRefreshTokens);
        }

        [Fact]
        public async Task RefreshGivesTheUserBackOnceAndANewAccessToken()
        {
            using var t = new TestDb();
            Seed(t);
            var refresh = (await SignIn(t, "salem", "pass-1")).AccessToken.Refresh.Token;
            var users = Users(t);

            var user = (await users.GetRefreshToken(refresh)).DoctorUser;
            Assert.Equal("u1", user.Id);
            // A refresh token gives the user back only once; the second lookup finds nothing.
            Assert.Null((await users.GetRefreshToken(refresh)).DoctorUser);
            Assert.Null((await users.GetRefreshToken("unknown")).DoctorUser);

            var again = await Auth(t).IsAuthenticated(user);
            Assert.True(again.IsAuthenticated);
            Assert.NotEqual(refresh, again.AccessToken.Refresh.Token);
            // Only the new refresh token remains stored after the second sign-in.
            Assert.Equal(again.AccessToken.Refresh.Token, Assert.Single(t.NewContext().DoctorRefreshTokens).Token);

            // With login disabled meanwhile, the token gives nothing back.
            t.Db.ClinicConfigs.Single().Json = "{}";
            t.Db.SaveChanges();
            // With login disabled the lookup answers null itself, not a result with a null user as
            // above.
            Assert.Null(await users.GetRefreshToken(again.AccessToken.Refresh.Token));
        }

        [Fact]
        public async Task SignOutRemovesTheRefreshToken()
        {
            using var t = new TestDb();
            Seed(t);
            var refresh = (await SignIn(t, "salem", "pass-1")).AccessToken.Refresh.Token;

            // One stored token is removed, and 1 is expected back.
            Assert.Equal(1, await Users(t).RemoveRefreshToken(refresh));

            Assert.Empty(t.NewContext().DoctorRefreshTokens);
        }

        [Fact]
        public async Task ChangePasswordChecksTheOldOneAndEndsTheSessions()
        {
            using var t = new TestDb();
            Seed(t);
            await SignIn(t, "salem", "pass-1");
            var users = Users(t);

            // An empty old password gives -1.
            Assert.Equal(-1, await users.ChangePassword(new ChangePassword { OldPassword = "", NewPassword = "pass-2" }, 1, "u1"));
            // A clinic id other than the user's also gives -1.
            Assert.Equal(-1, await users.ChangePassword(new ChangePassword { OldPassword = "pass-1", NewPassword = "pass-2" }, 2, "u1"));
            // A wrong old password gives -2, kept apart from the -1 cases.
            Assert.Equal(-2, await users.ChangePassword(new ChangePassword { OldPassword = "wrong", NewPassword = "pass-2" }, 1, "u1"));
            Assert.True(await users.ChangePassword(new ChangePassword { OldPassword = "pass-1", NewPassword = "pass-2" }, 1, "u1") > 0);

            // A successful change removes the user's refresh tokens, ending the open sessions.
            Assert.Empty(t.NewContext().DoctorRefreshTokens);
            Assert.False((await SignIn(t, "salem", "pass-1")).IsAuthenticated);
            Assert.True((await SignIn(t, "salem", "pass-2")).IsAuthenticated);
        }

        [Fact]
        public async Task TheDoctorsAccountAnswersProfileClinicTypesAndDoctorSearch()
        {
            using var t = new TestDb();
            var user = Seed(t);
            var otherDoctor = t.Add(new Doctor { ClinicId = 1, Code = 8, Name = "Amal", Mobile = "0792" });
            t.Add(new Doctor { ClinicId = 2, Code = 1, Name = "Salma" });
            // Laser is mapped only to a speciality the doctor lacks, so it must not show up among
            // his types.
            t.Add(new MedicalOperationTypeMedicalSpeciality { MedicalSpeciality = MedicalSpecialityEnum.Cosmetic, MedicalOperationType = MedicalOperationTypeEnum.Laser });
            var users = Users(t);

            Assert.True(await users.UpdatePhoto(new UpdateUserPhotoModel { PhotoBase64 = "cGhvdG8=" }, 1, "u1"));
            Assert.Equal("cGhvdG8=", t.NewContext().DoctorUsers.Single().Photo);
            // The clinic id must match the user's; with clinic 2 nothing is stored.
            Assert.False(await users.UpdatePhoto(new UpdateUserPhotoModel { PhotoBase64 = "x" }, 2, "u1"));

            var profile = await users.GetById(user.DoctorId, 1, "u1");
            Assert.Equal(("Salem", 7, "0791"), (Get<string>(profile, "Name"), Get<int>(profile, "Code"), Get<string>(profile, "Mobile")));
            Assert.Equal(new[] { MedicalSpecialityEnum.Gynecology }, Get<List<MedicalSpecialityEnum>>(profile, "Speciality"));
            Assert.Equal("Nile Clinic", (await users.GetClinicById(1)).Name);
            Assert.Null(await users.GetClinicById(2));
            var config = Assert.Single((System.Collections.IEnumerable)await users.GetClinicConfigration(1));
            Assert.Equal(LoginEnabled, Get<string>(config, "Json"));

            // Without a user id every operation type is answered.
            Assert.Equal(Enum.GetValues<MedicalOperationTypeEnum>(), await users.GetDoctorMedicalOperationType(null));
            Assert.Equal(new[] { MedicalOperationTypeEnum.MP_AntenatalCare }, await users.GetDoctorMedicalOperationType("u1"));

            // Included doctors first, then the clinic's matches by name, code or mobile, each once.
            async Task<IEnumerable<string>> Search(string term, string includeIds)
            {
                return ((IEnumerable<object>)await users.SearchByTerm(term, includeIds, 1, "u1")).Select(s => Get<string>(s, "Name") + " " + Get<string>(s, "Mobile"));
            }
            // Both included doctors come first, the signed-in doctor before the other, and the
            // other is listed once although "AM" also matches its name; clinic 2's doctor is not
            // searched.
            Assert.Equal(new[] { "Salem 0791", "Amal 0792" }, await Search("AM", $"{user.DoctorId},{otherDoctor.DoctorId}"));
            Assert.Equal(new[] { "Salem 0791" }, await Search("0791", null));
            // "8" matches only the other doctor's code, since Salem's code 7 and mobile 0791 do
            // not contain it.
            Assert.Equal(new[] { "Amal 0792" }, await Search("8", null));
            // Without a term every clinic 1 doctor is answered, the other doctor first.
            Assert.Equal(new[] { "Amal 0792", "Salem 0791" }, await Search(null, null));
        }

        [Fact]
        public async Task ClinicServicesAnswerTheClinicItsConfigAndBranches()
        {
            using var t = new TestDb();
            Seed(t);
            // A branch of clinic 2 shows that GetAll keeps to the clinic asked for.
            t.Add(new ClinicBranch { ClinicId = 2, Name = "Other clinic's" });

            var clinic = new ClinicService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor);
            var branches = await new ClinicBranchService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor).GetAll(1);

            Assert.Equal(("Nile Clinic", true), ((await clinic.GetById(1)).Name, (await clinic.GetById(1)).IsActive));
            // No clinic 3 exists, so null is answered.
            Assert.Null(await clinic.GetById(3));
            var config = Assert.Single((System.Collections.IEnumerable)await clinic.GetConfig(1));
            Assert.Equal(ClinicConfigTypeEnum.DoctorConfig, Get<ClinicConfigTypeEnum>(config, "TypeId"));
            Assert.Equal("Main", Assert.Single(branches).Name);
        }
    }
}
