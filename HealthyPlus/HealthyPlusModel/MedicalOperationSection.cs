/*
 * Entity classes for a patient's medical operations and the sheets recorded against them.
 * MedicalOperation ties one patient and one doctor to a date. Each sheet class derives from
 * BaseMedicalOperationTable, which supplies MedicalOperationId and the MedicalOperation navigation
 * that IMedicalOperationInterface asks for; this is how every sheet row points back at its
 * operation. The Lookup namespaces hold per-clinic name lists built on BaseClinicTable.
 * Prescriptions carry their own MedicalOperationId and own a list of items, each naming one
 * medicine and at most one dose.
 */
using HealthyPlusCore.Enums;
using HealthyPlusModel.Interface;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.MedicineSection;
using HealthyPlusModel.PatientSection;

namespace HealthyPlusModel.MedicalOperationSection
{
    /// <summary>
    /// One visit or procedure of a patient; the medical sheets hang on it by MedicalOperationId.
    /// </summary>
    public class MedicalOperation : BaseMultiUserBranchTable
    {
        /// <summary>
        /// Key of the operation; every sheet row and prescription that belongs to it stores this
        /// value in its own MedicalOperationId.
        /// </summary>
        public int MedicalOperationId { get; set; }
        /// <summary>
        /// Plain id with no navigation property; MedicalOperationType below is the class with a
        /// matching key.
        /// </summary>
        public int MedicalOperationTypeId { get; set; }
        public int PatientId { get; set; }
        /// <summary>
        /// Navigation paired with PatientId; both must agree when the two are set separately.
        /// </summary>
        public Patient Patient { get; set; }
        public int DoctorId { get; set; }
        public Doctor Doctor { get; set; }
        /// <summary>
        /// Non-nullable, so every operation has a date, unlike the sheets' optional Date fields.
        /// </summary>
        public DateTime OperationDate { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// Id and name only, with no ClinicId, so the list of types is the same for every clinic.
    /// </summary>
    public class MedicalOperationType
    {
        public int MedicalOperationTypeId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Base of the sheet rows that belong to one medical operation.
    /// </summary>
    public abstract class BaseMedicalOperationTable : BaseMultiUserBranchTable, IMedicalOperationInterface
    {
        /// <summary>
        /// Declared here rather than on each sheet, so every subclass gets the same foreign key and
        /// navigation and satisfies IMedicalOperationInterface without further code.
        /// </summary>
        public int MedicalOperationId { get; set; }
        public MedicalOperation MedicalOperation { get; set; }
    }
}

namespace HealthyPlusModel.MedicalOperationSection.AntenatalSection
{
    /// <summary>
    /// Header sheet of the antenatal section: mostly free-text strings, with nullable numbers and
    /// dates so any field can be left blank.
    /// </summary>
    public class MP_AntenatalCare : BaseMedicalOperationTable
    {
        public int MP_AntenatalCareId { get; set; }
        public string MarriageDuration { get; set; }
        /// <summary>
        /// Nullable, so a sheet saved without an age stores null rather than zero.
        /// </summary>
        public int? Age { get; set; }
        public string GPA { get; set; }
        public DateTime? LMP { get; set; }
        public DateTime? EDD { get; set; }
        public string RH { get; set; }
        public string NVD { get; set; }
        public string CS { get; set; }
        public string MedicalHistory { get; set; }
        public string SurgicalHistory { get; set; }
    }

    /// <summary>
    /// Each row holds its own Date and VisitNumber; nothing in the class limits how many rows share
    /// one operation.
    /// </summary>
    public class MP_AntenatalCareVisit : BaseMedicalOperationTable
    {
        public int MP_AntenatalCareVisitId { get; set; }
        public DateTime? Date { get; set; }
        public int? VisitNumber { get; set; }
        public string GA { get; set; }
        public string Hb { get; set; }
        /// <summary>
        /// A nullable bool has three states: yes, no, and null when not recorded.
        /// </summary>
        public bool? SinglePregnancy { get; set; }
        public string BP { get; set; }
        public string Urine { get; set; }
        public string Presentation { get; set; }
        public string Weight { get; set; }
        public string RBS { get; set; }
        public string GW { get; set; }
        public string LL { get; set; }
        public string Other { get; set; }
        public string Placenta { get; set; }
        public string AFI { get; set; }
        public string Complaint { get; set; }
    }
}

namespace HealthyPlusModel.MedicalOperationSection.DietSection
{
    /// <summary>
    /// Most answers come as a pair: a nullable flag and a free-text detail, e.g. HasAnyAllergies
    /// with AnyAllergies.
    /// </summary>
    public class MP_DietHistory : BaseMedicalOperationTable
    {
        public int MP_DietHistoryId { get; set; }
        public bool? ConsumeCaffeineDaily { get; set; }
        public string CaffeineDaily { get; set; }
        public bool? ConsumeSweetsFrequently { get; set; }
        public string SweetsFrequently { get; set; }
        public bool? UseSpicyFoods { get; set; }
        public string SpicyFoods { get; set; }
        public bool? HaveChronicDisease { get; set; }
        public string ChronicDisease { get; set; }
        public bool? DoPreviousSurgeries { get; set; }
        public string PreviousSurgeries { get; set; }
        public bool? HasAnyAllergies { get; set; }
        public string AnyAllergies { get; set; }
        public bool? HasLocalizedObesity { get; set; }
        public string LocalizedObesity { get; set; }
        /// <summary>
        /// This flag and the next have no matching detail string.
        /// </summary>
        public bool? HaveIrregularMenstrualCycle { get; set; }
        public bool? CurrentlyPregnantOrBreastfeeding { get; set; }
        public string PastWeightReductionTrials { get; set; }
    }

    /// <summary>
    /// One set of body measurements; each is a nullable double, so an unmeasured site stays null
    /// instead of 0.
    /// </summary>
    public class MP_DietHistoryFollowup : BaseMedicalOperationTable
    {
        public int MP_DietHistoryFollowupId { get; set; }
        public DateTime? Date { get; set; }
        public double? Weight { get; set; }
        public double? Chest { get; set; }
        public double? AbdomenUpper { get; set; }
        public double? AbdomenLower { get; set; }
        public double? Waist { get; set; }
        public double? RightLeg { get; set; }
        public double? LeftLeg { get; set; }
        public double? RightArm { get; set; }
        public double? LeftArm { get; set; }
        public string Notes { get; set; }
    }
}

namespace HealthyPlusModel.MedicalOperationSection.InfertilitySection
{
    /// <summary>
    /// Header of the infertility follow-up; Number is kept as a string, not an int.
    /// </summary>
    public class MP_FollowUpInfertility : BaseMedicalOperationTable
    {
        public int MP_FollowUpInfertilityId { get; set; }
        public string Lady { get; set; }
        public string Husband { get; set; }
        public string MarriageDuration { get; set; }
        public int? Age { get; set; }
        public string Number { get; set; }
    }

    /// <summary>
    /// OperationId and TransferTypeId are nullable ints without navigation properties, so these
    /// classes set up no link from them to any row.
    /// </summary>
    public class MP_FollowUpInfertilityVisit : BaseMedicalOperationTable
    {
        public int MP_FollowUpInfertilityVisitId { get; set; }
        public DateTime? Date { get; set; }
        public int? OperationId { get; set; }
        public int? TransferTypeId { get; set; }
        /// <summary>
        /// Ids of MP_FollowUpInfertilityTechnique joined by commas, e.g. "2,5".
        /// </summary>
        public string TechniqueIds { get; set; }
        /// <summary>
        /// The three counts are nullable, so null is kept apart from an explicit 0.
        /// </summary>
        public int? NumberOfEmbryos { get; set; }
        public int? NumberOfTries { get; set; }
        public int? NumberOfDays { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// Main infertility sheet: separate text fields for each partner's occupation, habits and
    /// previous marriage, plus free-text results.
    /// </summary>
    public class MP_InfertilitySheet : BaseMedicalOperationTable
    {
        public int MP_InfertilitySheetId { get; set; }
        public string Lady { get; set; }
        public string Husband { get; set; }
        public string MarriageDuration { get; set; }
        public int? Age { get; set; }
        public string MedicalHistory { get; set; }
        public string SurgicalHistory { get; set; }
        public string GPA { get; set; }
        public DateTime? LMP { get; set; }
        public string Sex { get; set; }
        public string NVD { get; set; }
        public string CS { get; set; }
        public string MaleOccupation { get; set; }
        public string FemaleOccupation { get; set; }
        public string MaleSpecialHabits { get; set; }
        public string FemaleSpecialHabits { get; set; }
        public string MalePreviousMarriage { get; set; }
        public string FemalePreviousMarriage { get; set; }
        /// <summary>
        /// Two separate text slots for semen analysis results rather than a list.
        /// </summary>
        public string SemenAnalysis1 { get; set; }
        public string SemenAnalysis2 { get; set; }
        public string Others { get; set; }
        public string Ultrasound { get; set; }
        public string HSG { get; set; }
        public string Laparoscopy { get; set; }
        public string Hysteroscopy { get; set; }
        public string IVFProtocols { get; set; }
    }

    /// <summary>
    /// Follicle counts and sizes are strings, so several values can be written as free text in one
    /// field.
    /// </summary>
    public class MP_InfertilitySheetFolliculometry : BaseMedicalOperationTable
    {
        public int MP_InfertilitySheetFolliculometryId { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? LMP { get; set; }
        public string Drugs { get; set; }
        public string NumberOfFollicles { get; set; }
        public string SizeOfFollicles { get; set; }
    }
}

namespace HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup
{
    /// <summary>
    /// The three infertility lookups derive from BaseClinicTable and declare Name through
    /// INameInterface.
    /// </summary>
    public class MP_FollowUpInfertilityTechnique : BaseClinicTable, INameInterface
    {
        public int MP_FollowUpInfertilityTechniqueId { get; set; }
        public string Name { get; set; }
    }

    public class MP_FollowUpInfertilityOperation : BaseClinicTable, INameInterface
    {
        public int MP_FollowUpInfertilityOperationId { get; set; }
        public string Name { get; set; }
    }

    public class MP_FollowUpInfertilityTransferType : BaseClinicTable, INameInterface
    {
        public int MP_FollowUpInfertilityTransferTypeId { get; set; }
        public string Name { get; set; }
    }
}

namespace HealthyPlusModel.MedicalOperationSection.CosmeticSection
{
    /// <summary>
    /// MP_CosmeticProcedureTypeId is a nullable int with no navigation, naming an
    /// MP_CosmeticProcedureType row by key only.
    /// </summary>
    public class MP_CosmeticProcedureFollowup : BaseMedicalOperationTable
    {
        public int MP_CosmeticProcedureFollowupId { get; set; }
        public DateTime? Date { get; set; }
        public int? MP_CosmeticProcedureTypeId { get; set; }
        public string Area { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// One laser session: where, how many pulses as text, and notes.
    /// </summary>
    public class MP_Laser : BaseMedicalOperationTable
    {
        public int MP_LaserId { get; set; }
        public DateTime? Date { get; set; }
        public string Area { get; set; }
        public string Pulses { get; set; }
        public string Notes { get; set; }
    }
}

namespace HealthyPlusModel.MedicalOperationSection.CosmeticSection.Lookup
{
    /// <summary>
    /// Has a Name like the infertility lookups but does not declare INameInterface.
    /// </summary>
    public class MP_CosmeticProcedureType : BaseClinicTable
    {
        public int MP_CosmeticProcedureTypeId { get; set; }
        public string Name { get; set; }
    }
}

namespace HealthyPlusModel.MedicalOperationSection.PrescriptionSection
{
    /// <summary>
    /// Derives from BaseClinicTable, not BaseMedicalOperationTable, so it declares the operation
    /// key and navigation itself; the int is non-nullable, so each prescription belongs to one
    /// operation.
    /// </summary>
    public class Prescription : BaseClinicTable
    {
        public int PrescriptionId { get; set; }
        public int MedicalOperationId { get; set; }
        public MedicalOperation MedicalOperation { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new prescription can take items at once without a null
        /// check.
        /// </summary>
        public ICollection<PrescriptionItem> PrescriptionItem { get; set; } = new List<PrescriptionItem>();
    }

    /// <summary>
    /// A plain class that declares its own ClinicId and the same four stamp properties
    /// IUserOperationInterface lists, without declaring that interface.
    /// </summary>
    public class PrescriptionItem
    {
        public int PrescriptionItemId { get; set; }
        public int ClinicId { get; set; }
        public int PrescriptionId { get; set; }
        public Prescription Prescription { get; set; }
        public int MedicineId { get; set; }
        public Medicine Medicine { get; set; }
        /// <summary>
        /// The medicine is required and the dose is optional: MedicineId is an int and
        /// MedicineDoseId is an int?.
        /// </summary>
        public int? MedicineDoseId { get; set; }
        public MedicineDose MedicineDose { get; set; }
        public string Notes { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        /// <summary>
        /// Nullable, so a row can exist with only its creation stamp.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
    }
}
