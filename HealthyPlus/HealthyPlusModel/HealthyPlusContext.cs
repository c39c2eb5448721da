/*
 * The Entity Framework Core context behind the services. It exposes one DbSet per entity, defines
 * two separate one-way links between Doctor and DoctorUser, and seeds MedicalOperationTypes from
 * MedicalOperationTypeEnum. StockConsumptionCommonHelper reads StockConsumptions without tracking.
 * UserInterfaceService reads ClinicConfigs and adds rows to it.
 */
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.BookingSection;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.DeviceSection;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.AntenatalSection;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection.Lookup;
using HealthyPlusModel.MedicalOperationSection.DietSection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel.MedicalOperationSection.PrescriptionSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.MedicineSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.StockTransactionSection;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel
{
    /// <summary>
    /// The product's database. The host picks the provider and creates the schema
    /// (Database.EnsureCreated).
    /// </summary>
    public class HealthyPlusContext : DbContext
    {
        /// <summary>
        /// The provider and connection arrive only through the options handed to the base
        /// DbContext. This class configures neither itself.
        /// </summary>
        public HealthyPlusContext(DbContextOptions<HealthyPlusContext> options) : base(options)
        {
        }

        public DbSet<Clinic> Clinics { get; set; }
        public DbSet<ClinicBranch> ClinicBranches { get; set; }
        /// <summary>
        /// UserInterfaceService.Check reads this set and adds a row to it for any missing config
        /// kind.
        /// </summary>
        public DbSet<ClinicConfig> ClinicConfigs { get; set; }
        public DbSet<Device> Devices { get; set; }
        public DbSet<DrugCompany> DrugCompanies { get; set; }
        public DbSet<BookingStatus> BookingStatuses { get; set; }
        public DbSet<Booking> Bookings { get; set; }
        /// <summary>
        /// Queried with AsNoTracking by the stock search, so the rows it loads are not tracked for
        /// saving.
        /// </summary>
        public DbSet<StockConsumption> StockConsumptions { get; set; }
        public DbSet<Doctor> Doctors { get; set; }
        public DbSet<DoctorUser> DoctorUsers { get; set; }
        public DbSet<DoctorRefreshToken> DoctorRefreshTokens { get; set; }
        public DbSet<DoctorMedicalSpeciality> DoctorMedicalSpecialities { get; set; }
        public DbSet<MedicalOperationTypeMedicalSpeciality> MedicalOperationTypeMedicalSpecialities { get; set; }
        public DbSet<Patient> Patients { get; set; }
        public DbSet<PatientFile> PatientFiles { get; set; }
        public DbSet<Operation> Operations { get; set; }
        public DbSet<OperationCategory> OperationCategories { get; set; }
        public DbSet<OperationRecord> OperationRecords { get; set; }
        public DbSet<Medicine> Medicines { get; set; }
        public DbSet<MedicineDose> MedicineDoses { get; set; }
        public DbSet<MedicalOperation> MedicalOperations { get; set; }
        public DbSet<MedicalOperationType> MedicalOperationTypes { get; set; }
        public DbSet<MP_AntenatalCare> MP_AntenatalCares { get; set; }
        public DbSet<MP_AntenatalCareVisit> MP_AntenatalCareVisits { get; set; }
        public DbSet<MP_DietHistory> MP_DietHistories { get; set; }
        public DbSet<MP_DietHistoryFollowup> MP_DietHistoryFollowups { get; set; }
        /// <summary>
        /// These three sets keep the singular entity name, unlike the plural names around them. By
        /// EF Core convention, their table names follow the property names.
        /// </summary>
        public DbSet<MP_FollowUpInfertility> MP_FollowUpInfertility { get; set; }
        public DbSet<MP_FollowUpInfertilityVisit> MP_FollowUpInfertilityVisits { get; set; }
        public DbSet<MP_InfertilitySheet> MP_InfertilitySheet { get; set; }
        public DbSet<MP_InfertilitySheetFolliculometry> MP_InfertilitySheetFolliculometry { get; set; }
        public DbSet<MP_FollowUpInfertilityTechnique> MP_FollowUpInfertilityTechniques { get; set; }
        public DbSet<MP_FollowUpInfertilityOperation> MP_FollowUpInfertilityOperations { get; set; }
        public DbSet<MP_FollowUpInfertilityTransferType> MP_FollowUpInfertilityTransferTypes { get; set; }
        public DbSet<MP_CosmeticProcedureFollowup> MP_CosmeticProcedureFollowups { get; set; }
        public DbSet<MP_CosmeticProcedureType> MP_CosmeticProcedureTypes { get; set; }
        public DbSet<MP_Laser> MP_Lasers { get; set; }
        public DbSet<Prescription> Prescriptions { get; set; }
        public DbSet<PrescriptionItem> PrescriptionItems { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The doctor points at its user account, and the account at its doctor: two
            // relationships, neither the inverse of the other.
            modelBuilder.Entity<Doctor>().HasOne(s => s.DoctorUser).WithMany().HasForeignKey(s => s.UserId);
            // WithMany() without a navigation lets the model allow several doctors to name one
            // user and several users to name one doctor. Keeping a Doctor's UserId and its
            // DoctorUser's DoctorId pointing at each other is left to the code that writes them.
            modelBuilder.Entity<DoctorUser>().HasOne(s => s.Doctor).WithMany().HasForeignKey(s => s.DoctorId);

            // HasData adds one seed row per enum member, with the id set to the member's value and
            // the Name set to the member's name: 3 becomes a row named "MP_AntenatalCare". Adding
            // a member adds a seeded row, and renaming one changes the seeded Name.
            modelBuilder.Entity<MedicalOperationType>().HasData(Enum.GetValues<MedicalOperationTypeEnum>()
                .Select(s => new MedicalOperationType { MedicalOperationTypeId = (int)s, Name = s.ToString() }));
        }
    }
}
