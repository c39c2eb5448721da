/*
 * View models for medical operations and for the sheets attached to them. BaseMedicalPageModel<T>
 * is the page shape: the operation, a list of follow-up rows of type T, the ids of rows removed on
 * edit, and the operation's files. Each sheet page model derives from it, adds the sheet's own
 * fields and picks its row type. IBaseMedicalFollowupService answers with such a page model as its
 * T3. ParseClinicalNoteRequest and ParseClinicalNoteResult are the input and output of
 * IClinicalNoteAiParser.ParseAsync.
 */
using HealthyPlusCore.Interface;

namespace HealthyPlusCore.Models.MedicalOperationSection
{
    public class MedicalOperationViewModel : ICodeInterface
    {
        public int? MedicalOperationId { get; set; }
        public int? Code { get; set; }
        /// <summary>
        /// Shares its ids with the rows the context seeds from MedicalOperationTypeEnum, where 3 is
        /// MP_AntenatalCare.
        /// </summary>
        public int? MedicalOperationTypeId { get; set; }
        public int? PatientId { get; set; }
        public int? DoctorId { get; set; }
        public int? ClinicBranchId { get; set; }
        public DateTime? OperationDate { get; set; }
        public string Notes { get; set; }
    }

    public class MedicalOperationTypeViewModel
    {
        public int? MedicalOperationTypeId { get; set; }
        public string Name { get; set; }
    }

    public class MedicalOperationSearchModel : BaseSearchModel
    {
        public int? PatientId { get; set; }
        public int? DoctorId { get; set; }
        public int? MedicalOperationTypeId { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }

    /// <summary>
    /// A sheet's page: the operation, the sheet's follow-up rows (T), the ids of rows to remove on
    /// edit and the operation's files.
    /// </summary>
    public class BaseMedicalPageModel<T> : ICodeInterface, IMedicalExtendedFollowupInterface<T>
    {
        public int? MedicalOperationId { get; set; }
        public int? Code { get; set; }
        public MedicalOperationViewModel MedicalOperation { get; set; }
        /// <summary>
        /// Every row type used with this base in this file implements ICodeInterface, so each row
        /// has its own nullable id and Code, and both stay null until the row is stored.
        /// </summary>
        public List<T> Followup { get; set; }
        /// <summary>
        /// This list is not part of IMedicalExtendedFollowupInterface. Code that works through that
        /// interface sees Followup but not this list.
        /// </summary>
        public List<int> Followup_Deleted { get; set; }
        /// <summary>
        /// Typed as object, matching PatientFiles in IMedicalExtendedFollowupInterface.
        /// </summary>
        public object PatientFiles { get; set; }
    }

    /// <summary>
    /// A free-text clinical note to be read into fields.
    /// </summary>
    public class ParseClinicalNoteRequest
    {
        public string Note { get; set; }
        public int? MedicalOperationTypeId { get; set; }
    }

    public class ParseClinicalNoteResult
    {
        /// <summary>
        /// Starts as an empty dictionary, so a result with no fields read still enumerates without
        /// a null check unless a caller sets it to null.
        /// </summary>
        public Dictionary<string, string> Fields { get; set; } = new();
    }
}

namespace HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection
{
    /// <summary>
    /// Antenatal page: pregnancy data recorded once per operation, with the visits as Followup
    /// rows.
    /// </summary>
    public class MP_AntenatalCarePageModel : BaseMedicalPageModel<MP_AntenatalCareVisitViewModel>
    {
        public string MarriageDuration { get; set; }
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
    /// One antenatal visit row. Its readings are kept as strings, so values are stored as entered
    /// rather than parsed into numbers.
    /// </summary>
    public class MP_AntenatalCareVisitViewModel : ICodeInterface
    {
        public int? MP_AntenatalCareVisitId { get; set; }
        public int? Code { get; set; }
        public DateTime? Date { get; set; }
        public int? VisitNumber { get; set; }
        public string GA { get; set; }
        public string Hb { get; set; }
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

namespace HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection
{
    /// <summary>
    /// Follow-up infertility page: couple data once per operation, with one visit row per
    /// follow-up.
    /// </summary>
    public class MP_FollowUpInfertilityPageModel : BaseMedicalPageModel<MP_FollowUpInfertilityVisitViewModel>
    {
        public string Lady { get; set; }
        public string Husband { get; set; }
        public string MarriageDuration { get; set; }
        public int? Age { get; set; }
        public string Number { get; set; }
    }

    public class MP_FollowUpInfertilityVisitViewModel : ICodeInterface
    {
        public int? MP_FollowUpInfertilityVisitId { get; set; }
        public int? Code { get; set; }
        public DateTime? Date { get; set; }
        public int? OperationId { get; set; }
        public int? TransferTypeId { get; set; }
        /// <summary>
        /// The only list on the visit: it holds several ids, where OperationId and TransferTypeId
        /// each hold a single id.
        /// </summary>
        public List<int> TechniqueIds { get; set; }
        public int? NumberOfEmbryos { get; set; }
        public int? NumberOfTries { get; set; }
        public int? NumberOfDays { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// Infertility sheet page whose Followup rows are folliculometry entries. Most history and test
    /// fields are free-text strings.
    /// </summary>
    public class MP_InfertilitySheetPageModel : BaseMedicalPageModel<MP_InfertilitySheetFolliculometryViewModel>
    {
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
        public string SemenAnalysis1 { get; set; }
        public string SemenAnalysis2 { get; set; }
        public string Others { get; set; }
        public string Ultrasound { get; set; }
        public string HSG { get; set; }
        public string Laparoscopy { get; set; }
        public string Hysteroscopy { get; set; }
        public string IVFProtocols { get; set; }
    }

    public class MP_InfertilitySheetFolliculometryViewModel : ICodeInterface
    {
        public int? MP_InfertilitySheetFolliculometryId { get; set; }
        public int? Code { get; set; }
        public DateTime? Date { get; set; }
        /// <summary>
        /// LMP also exists on the sheet page model. Each folliculometry row keeps its own value
        /// next to the page's.
        /// </summary>
        public DateTime? LMP { get; set; }
        public string Drugs { get; set; }
        /// <summary>
        /// NumberOfFollicles and SizeOfFollicles are strings, not numbers, so they can hold several
        /// values or free text as entered.
        /// </summary>
        public string NumberOfFollicles { get; set; }
        public string SizeOfFollicles { get; set; }
    }
}

namespace HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup
{
    /// <summary>
    /// These three lookup models share the same shape: a nullable id, a Code from ICodeInterface,
    /// and a Name.
    /// </summary>
    public class MP_FollowUpInfertilityTechniqueViewModel : ICodeInterface
    {
        public int? MP_FollowUpInfertilityTechniqueId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
    }

    public class MP_FollowUpInfertilityOperationViewModel : ICodeInterface
    {
        public int? MP_FollowUpInfertilityOperationId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
    }

    public class MP_FollowUpInfertilityTransferTypeViewModel : ICodeInterface
    {
        public int? MP_FollowUpInfertilityTransferTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
    }
}

namespace HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection
{
    /// <summary>
    /// The cosmetic procedure page adds no fields of its own. Everything lives in the base page and
    /// its follow-up rows.
    /// </summary>
    public class MP_CosmeticProcedurePageModel : BaseMedicalPageModel<CosmeticProcedureFollowupViewModel>
    {
    }

    public class CosmeticProcedureFollowupViewModel : ICodeInterface
    {
        public int? MP_CosmeticProcedureFollowupId { get; set; }
        public int? Code { get; set; }
        public DateTime? Date { get; set; }
        public int? MP_CosmeticProcedureTypeId { get; set; }
        public string Area { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// The laser page likewise adds nothing. Each session is one MP_LaserViewModel row in Followup.
    /// </summary>
    public class MP_LaserPageModel : BaseMedicalPageModel<MP_LaserViewModel>
    {
    }

    public class MP_LaserViewModel : ICodeInterface
    {
        public int? MP_LaserId { get; set; }
        public int? Code { get; set; }
        public DateTime? Date { get; set; }
        public string Area { get; set; }
        /// <summary>
        /// Pulses is a string, so the value is stored as entered rather than as a count.
        /// </summary>
        public string Pulses { get; set; }
        public string Notes { get; set; }
    }
}
