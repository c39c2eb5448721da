// What the API host does for sign-in, and no more: it registers the services on a SQLite file,
// stores one clinic with a doctor who may sign in, and signs that doctor in.
using System.Security.Cryptography;
using Chronicle.Services;
using DoctorService;
using DoctorService.ClinicSection;
using DoctorService.MedicalStaffSection;
using HealthyPlusCommonHelper;
using HealthyPlusCommonHelper.MedicalStaffSection;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Helpers;
using HealthyPlusCore.Models.Security;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// The account stored below uses the same user name and password; sign-in later passes them in
// plain text.
const string DemoUser = "demo.doctor";
const string DemoPassword = "demo-password-1";
// A relative path, so the database is created in the current working directory.
const string DatabaseFile = "example.db";

// Environment variables (MasterKey, TokenManagement__Secret, ...) win; a key nobody set is made at
// random, so nobody holds it.
string RandomKey() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(48));
// Sources added later override earlier ones, so AddEnvironmentVariables after the in-memory values
// lets a variable such as TokenManagement__Secret replace the random default; the double
// underscore stands for the section colon.
var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string>
    {
        ["MasterKey"] = RandomKey(),
        ["TokenManagement:Secret"] = RandomKey(),
        ["TokenManagement:Issuer"] = "DoctorService.Example",
        ["TokenManagement:AccessExpiration"] = "1",
        ["TokenManagement:RefreshExpiration"] = "7"
    })
    .AddEnvironmentVariables()
    .Build();

var services = new ServiceCollection();
services.AddSingleton<IConfiguration>(configuration);
// Binds the TokenManagement section to options, so services asking for that type get these values.
services.Configure<TokenManagement>(configuration.GetSection("TokenManagement"));
services.AddLogging(s => s.AddConsole().SetMinimumLevel(LogLevel.Warning));
services.AddHttpContextAccessor();
services.AddSingleton<IErrorLoggingService, ErrorLoggingService>();
services.AddSingleton<IExternalApiLoggingService, ExternalApiLoggingService>();
services.AddAutoMapper(typeof(MappingProfile));
// The same context type the services use, pointed at the SQLite file.
services.AddDbContext<HealthyPlusContext>(s => s.UseSqlite($"Data Source={DatabaseFile}"));
services.AddScoped<IUserInterfaceService, UserInterfaceService>();
services.AddScoped<IDoctorCommonHelper, DoctorCommonHelper>();
services.AddScoped<IClinicBranchService, ClinicBranchService>();
services.AddScoped<IDoctorUserService, DoctorUserService>();
services.AddScoped<IAuthenticateService, AuthenticateService>();

using var provider = services.BuildServiceProvider();
// The context and the services are scoped, so they are resolved from a scope, not from the root
// provider.
using var scope = provider.CreateScope();
var db = scope.ServiceProvider.GetRequiredService<HealthyPlusContext>();
// Deleting and then creating gives each run an empty database, so the rows below never clash with
// earlier runs.
db.Database.EnsureDeleted();
db.Database.EnsureCreated();

// Sign-in needs the doctor's speciality to work with at least one medical operation type.
db.MedicalOperationTypeMedicalSpecialities.Add(new MedicalOperationTypeMedicalSpeciality { MedicalSpeciality = MedicalSpecialityEnum.Dietetics, MedicalOperationType = MedicalOperationTypeEnum.MP_DietHistory });

// The demo clinic. The doctor is stored before its account, which names it, and then points at it.
var clinic = new Clinic { Name = "Demo Clinic", IsActive = true };
db.Clinics.Add(clinic);
// Saving here generates clinic.ClinicId, which the branch, config and doctor rows need.
db.SaveChanges();
db.ClinicBranches.Add(new ClinicBranch { ClinicId = clinic.ClinicId, Name = "Main branch" });
// The doctor settings are stored as one JSON string of type DoctorConfig for the clinic.
db.ClinicConfigs.Add(new ClinicConfig { ClinicId = clinic.ClinicId, TypeId = ClinicConfigTypeEnum.DoctorConfig, Json = "{\"enableLogin\":true}" });
var doctor = new Doctor { ClinicId = clinic.ClinicId, Code = 1, Name = "Demo Doctor" };
db.Doctors.Add(doctor);
// Saving here generates doctor.DoctorId for the speciality and the account.
db.SaveChanges();
db.DoctorMedicalSpecialities.Add(new DoctorMedicalSpeciality { DoctorId = doctor.DoctorId, MedicalSpeciality = MedicalSpecialityEnum.Dietetics });
var user = new DoctorUser
{
    Id = Guid.NewGuid().ToString(),
    UserName = DemoUser,
    Email = "demo.doctor@example.invalid",
    PasswordHash = IdentityHelper.HashPassword(DemoPassword),
    ClinicId = clinic.ClinicId,
    DoctorId = doctor.DoctorId
};
db.DoctorUsers.Add(user);
db.SaveChanges();
doctor.UserId = user.Id;
// The doctor is still tracked by the context, so changing UserId is enough for this save to write
// the update.
db.SaveChanges();

// Sign-in receives only the user name and password; everything it returns comes from the rows
// stored above.
var answer = await scope.ServiceProvider.GetRequiredService<IAuthenticateService>()
    .IsAuthenticated(new TokenRequest { Username = DemoUser, Password = DemoPassword });

// Message may be null, so a fixed text stands in when sign-in fails without one.
Console.WriteLine(answer.IsAuthenticated ? $"Signed in as {DemoUser}." : $"Not signed in: {answer.Message ?? "user name or password refused"}.");
// AccessToken is read only when sign-in succeeded.
if (answer.IsAuthenticated)
{
    Console.WriteLine($"Clinic:   {answer.AccessToken.ClinicName}");
    // The "u" format prints the time in sortable form with a trailing Z.
    Console.WriteLine($"Expires:  {answer.AccessToken.Expiration:u}");
    Console.WriteLine($"Branches: {answer.AccessToken.Branches.Count}");
    // Joins the returned operation types with commas; with the rows above this should list the
    // single type paired with Dietetics.
    Console.WriteLine($"Operation types: {string.Join(", ", answer.AccessToken.DoctorMedicalOperationTypes)}");
}
