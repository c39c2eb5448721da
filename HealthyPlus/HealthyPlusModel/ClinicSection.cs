/*
 * Entity classes for clinics, their branches and configurations, devices, drugs and units,
 * bookings and stock consumption. Booking and StockConsumption extend BaseClinicTable, which gives
 * them ClinicId, a Code, and creation and modification stamps. Their navigation properties to
 * Doctor, Patient, BookingStatus and Drug are what queries such as the stock search read names
 * through.
 */
using HealthyPlusCore.Enums;

namespace HealthyPlusModel.ClinicSection
{
    public class Clinic
    {
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }

    public class ClinicBranch
    {
        public int ClinicBranchId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One configuration of a clinic: Json holds the settings object of the kind TypeId names.
    /// </summary>
    public class ClinicConfig
    {
        public int ClinicConfigId { get; set; }
        public int ClinicId { get; set; }
        /// <summary>
        /// Stored as the enum itself, so UserInterfaceService.Check compares it directly with
        /// ClinicConfigTypeEnum values. After a check, a clinic has a row for every enum member.
        /// </summary>
        public ClinicConfigTypeEnum TypeId { get; set; }
        /// <summary>
        /// Check seeds new rows with "{}", so a fresh row sets no settings until something writes
        /// them.
        /// </summary>
        public string Json { get; set; }
    }
}

namespace HealthyPlusModel.DeviceSection
{
    public class Device
    {
        public int DeviceId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public int? DeviceTypeId { get; set; }
    }
}

namespace HealthyPlusModel.DrugSection
{
    public class DrugCompany
    {
        public int DrugCompanyId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }

    public class Drug
    {
        public int DrugId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }

    public class Unit
    {
        public int UnitId { get; set; }
        public string Name { get; set; }
    }

    public class DrugUnit
    {
        public int DrugUnitId { get; set; }
        public int DrugId { get; set; }
        public int UnitId { get; set; }
        public Unit Unit { get; set; }
    }
}

namespace HealthyPlusModel.BookingSection
{
    public class BookingStatus
    {
        public int BookingStatusId { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
    }

    public class Booking : BaseClinicTable
    {
        public int BookingId { get; set; }
        /// <summary>
        /// Declared here because BaseClinicTable has no branch column. BaseMultiUserBranchTable is
        /// the base that carries one.
        /// </summary>
        public int ClinicBranchId { get; set; }
        public int DoctorId { get; set; }
        public MedicalStaffSection.Doctor Doctor { get; set; }
        public int PatientId { get; set; }
        public PatientSection.Patient Patient { get; set; }
        public int? BookingStatusId { get; set; }
        public BookingStatus BookingStatus { get; set; }
        public DateTime Date { get; set; }
        public string Notes { get; set; }
    }
}

namespace HealthyPlusModel.StockTransactionSection
{
    /// <summary>
    /// Stock that a doctor used: Count units of a drug taken from the clinic's stock.
    /// </summary>
    public class StockConsumption : BaseClinicTable
    {
        public int StockConsumptionId { get; set; }
        public int ClinicBranchId { get; set; }
        public int DoctorId { get; set; }
        public MedicalStaffSection.Doctor Doctor { get; set; }
        public int DrugId { get; set; }
        public DrugSection.Drug Drug { get; set; }
        /// <summary>
        /// A double, so fractional amounts such as 0.5 of a unit can be stored. The stock search
        /// returns it unchanged.
        /// </summary>
        public double Count { get; set; }
        /// <summary>
        /// The stock search filters on this value and sorts newest first, with StockConsumptionId
        /// breaking ties.
        /// </summary>
        public DateTime Date { get; set; }
        public string Notes { get; set; }
    }
}
