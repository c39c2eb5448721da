/*
 * Entities for the clinic's priced operations and the records of performing them. Operation is the
 * catalogue entry: a name and cost, the branches that offer it through ClinicBranchOperation, and
 * the drugs it uses through OperationDrug. OperationRecord is one performance for a patient at a
 * branch by a doctor. It keeps its own Cost, Count and Discount and collects the drugs,
 * consumables, receipts and patient files attached to it. The medicine catalogue and per-clinic
 * doses that prescriptions use are declared here as well.
 */
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.DeviceSection;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;

namespace HealthyPlusModel.OperationSection
{
    public class Operation : BaseClinicTable
    {
        public int OperationId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A double, so fractional prices are kept without rounding.
        /// </summary>
        public double Cost { get; set; }
        public bool IsActive { get; set; }
        public bool IsLock { get; set; }
        /// <summary>
        /// Billed per day from the operation date until EndDate rather than per count.
        /// </summary>
        public bool RelatedToTime { get; set; }
        /// <summary>
        /// No navigation property for the type; OperationCategoryId has one just below.
        /// </summary>
        public int? OperationTypeId { get; set; }
        public int? OperationCategoryId { get; set; }
        public OperationCategory OperationCategory { get; set; }
        /// <summary>
        /// Both collections start empty, so new operations can take branch and drug rows at once.
        /// </summary>
        public ICollection<ClinicBranchOperation> ClinicBranchOperation { get; set; } = new List<ClinicBranchOperation>();
        public ICollection<OperationDrug> OperationDrug { get; set; } = new List<OperationDrug>();
    }

    public class OperationCategory : BaseClinicTable
    {
        public int OperationCategoryId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Join row: an operation is offered at each branch that has a row here.
    /// </summary>
    public class ClinicBranchOperation
    {
        public int ClinicBranchOperationId { get; set; }
        public int OperationId { get; set; }
        public int ClinicBranchId { get; set; }
    }

    public class OperationDrug
    {
        public int OperationDrugId { get; set; }
        public int OperationId { get; set; }
        public int DrugId { get; set; }
        /// <summary>
        /// A double, so an operation can use a fractional amount of a drug.
        /// </summary>
        public double Count { get; set; }
    }
}

namespace HealthyPlusModel.OperationRecordSection
{
    /// <summary>
    /// One operation done for a patient: billed Cost * Count - Discount.
    /// </summary>
    public class OperationRecord : BaseClinicTable
    {
        public int OperationRecordId { get; set; }
        public DateTime OperationDate { get; set; }
        public TimeSpan? OperationTime { get; set; }
        public DateTime? EndDate { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// The record holds its own price next to Operation.Cost; e.g. Cost 50, Count 3, Discount
        /// 20 gives 50 * 3 - 20 = 130.
        /// </summary>
        public double Cost { get; set; }
        public double Count { get; set; }
        public double Discount { get; set; }
        public double DoctorCost { get; set; }
        /// <summary>
        /// DoctorCost and IsDoctorCase are stored per record, not on the operation.
        /// </summary>
        public bool IsDoctorCase { get; set; }
        public int ClinicBranchId { get; set; }
        public ClinicBranch ClinicBranch { get; set; }
        public int DoctorId { get; set; }
        public Doctor Doctor { get; set; }
        public int PatientId { get; set; }
        public Patient Patient { get; set; }
        public int? NurseId { get; set; }
        public Nurse Nurse { get; set; }
        public int OperationId { get; set; }
        public Operation Operation { get; set; }
        /// <summary>
        /// Two optional keys to the same Device type, each with its own navigation, so one record
        /// can name a device and a laser device separately.
        /// </summary>
        public int? DeviceId { get; set; }
        public Device Device { get; set; }
        public int? DeviceLaserId { get; set; }
        public Device DeviceLaser { get; set; }
        public ICollection<PatientFile> PatientFile { get; set; } = new List<PatientFile>();
        /// <summary>
        /// All four collections start empty, so drugs, consumables, receipts and files can be added
        /// to a new record directly.
        /// </summary>
        public ICollection<OperationRecordDrug> OperationRecordDrug { get; set; } = new List<OperationRecordDrug>();
        public ICollection<OperationRecordConsumable> OperationRecordConsumable { get; set; } = new List<OperationRecordConsumable>();
        public ICollection<OperationRecordReceipt> OperationRecordReceipt { get; set; } = new List<OperationRecordReceipt>();
    }

    public class OperationRecordDrug
    {
        public int OperationRecordDrugId { get; set; }
        public int OperationRecordId { get; set; }
        public int Code { get; set; }
        public int DrugId { get; set; }
        public Drug Drug { get; set; }
        public int DrugUnitId { get; set; }
        public DrugUnit DrugUnit { get; set; }
        /// <summary>
        /// Nullable, so a drug line can be saved without a stock row.
        /// </summary>
        public int? ClinicStockId { get; set; }
        /// <summary>
        /// A double, as in OperationDrug, so fractional quantities are kept.
        /// </summary>
        public double Count { get; set; }
        public string Notes { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }

    public class OperationRecordConsumable
    {
        public int OperationRecordConsumableId { get; set; }
        public int OperationRecordId { get; set; }
        /// <summary>
        /// One priced consumable; only its price is stored.
        /// </summary>
        public double Price { get; set; }
    }

    public class OperationRecordReceipt
    {
        public int OperationRecordReceiptId { get; set; }
        public int OperationRecordId { get; set; }
        /// <summary>
        /// One payment against the record.
        /// </summary>
        public double Paid { get; set; }
    }
}

namespace HealthyPlusModel.MedicineSection
{
    /// <summary>
    /// The shared medicine catalogue.
    /// </summary>
    public class Medicine
    {
        /// <summary>
        /// No ClinicId and no BaseClinicTable base, unlike MedicineDose, so every clinic sees the
        /// same medicine rows.
        /// </summary>
        public int MedicineId { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string TradeName { get; set; }
        public string ScientificName { get; set; }
        /// <summary>
        /// Nullable, so a medicine can be listed without a price.
        /// </summary>
        public double? Price { get; set; }
        public string Image { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Doses are per clinic through BaseClinicTable; PrescriptionItem refers to them through an
    /// optional key.
    /// </summary>
    public class MedicineDose : BaseClinicTable
    {
        public int MedicineDoseId { get; set; }
        public string Name { get; set; }
    }
}
