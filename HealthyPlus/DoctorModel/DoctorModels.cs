/*
 * Data shapes the doctor side exchanges: the sign-in answer with its tokens, profile and starting
 * lists, the doctor's profile and photo upload, lookup rows for drug companies, medicine doses and
 * cosmetic procedure types, search filters for operation records and patients, the diet history
 * sheet with its measurement follow-ups, and prescriptions with their items. They hold no logic
 * and only carry values. The lookups that implement ICodeInterface pair a nullable Code with a
 * nullable id.
 */
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.ClinicSection;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.Security;

namespace DoctorModel
{
    /// <summary>
    /// What a signed-in doctor receives: the access token and what the doctor's screens start
    /// with.
    /// </summary>
    public class DoctorAccessToken
    {
        public string Token { get; set; }
        public DateTime Expiration { get; set; }
        public RefreshTokenDto Refresh { get; set; }
        /// <summary>
        /// MedicalStaffSection here resolves to DoctorModel.MedicalStaffSection, so Profile is the
        /// DoctorUserViewModel declared below and not a HealthyPlusCore type.
        /// </summary>
        public MedicalStaffSection.DoctorUserViewModel Profile { get; set; }
        /// <summary>
        /// Operation types arrive as enum values, not as ids or names.
        /// </summary>
        public List<MedicalOperationTypeEnum> DoctorMedicalOperationTypes { get; set; }
        /// <summary>
        /// Config is typed object, so System.Text.Json writes whatever settings object is placed
        /// here in its own runtime shape.
        /// </summary>
        public object Config { get; set; }
        public List<ClinicBranchViewModel> Branches { get; set; }
        public string ClinicName { get; set; }
    }
}

namespace DoctorModel.MedicalStaffSection
{
    public class DoctorUserViewModel
    {
        /// <summary>
        /// DoctorId and Code are plain ints, so a profile always carries both, while GenderId may
        /// be null.
        /// </summary>
        public int DoctorId { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
        public int? GenderId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string Telephone { get; set; }
        public string Mobile { get; set; }
        public string Degree { get; set; }
        /// <summary>
        /// A list of MedicalSpecialityEnum values, so one doctor can have several specialities.
        /// </summary>
        public List<MedicalSpecialityEnum> DoctorSpeciality { get; set; }
    }

    public class UpdateUserPhotoModel
    {
        /// <summary>
        /// The photo travels as base64 text in the request body, not as a file upload.
        /// </summary>
        public string PhotoBase64 { get; set; }
    }
}

namespace DoctorModel.DrugSection
{
    /// <summary>
    /// Unlike the other lookups here, this one does not implement ICodeInterface and has no Code.
    /// </summary>
    public class DrugCompanyViewModel
    {
        public int? DrugCompanyId { get; set; }
        public string Name { get; set; }
    }
}

namespace DoctorModel.MedicineSection
{
    public class MedicineDoseViewModel : ICodeInterface
    {
        public int? MedicineDoseId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
    }
}

namespace DoctorModel.OperationRecordSection
{
    /// <summary>
    /// OperationList and OperationCategoryList each hold several ids, while every other field takes
    /// a single value.
    /// </summary>
    public class OperationRecordSearchModel : BaseSearchModel
    {
        public int? PatientId { get; set; }
        public List<int> OperationList { get; set; }
        public List<int> OperationCategoryList { get; set; }
        public string Notes { get; set; }
        public DateTime? OperationDateFrom { get; set; }
        public DateTime? OperationDateTo { get; set; }
        public bool? IsDoctorCase { get; set; }
        public int? Code { get; set; }
        public int? PatientClassificationId { get; set; }
    }
}

namespace DoctorModel.PatientSection
{
    public class PatientOperationRecordSearchModel : BaseSearchModel
    {
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public string PatientName { get; set; }
        public string Mobile { get; set; }
        public int? Code { get; set; }
    }
}

namespace DoctorModel.MedicalOperationSection.DietSection
{
    /// <summary>
    /// Most history questions come as a nullable yes/no flag plus a text with the details. The
    /// menstrual-cycle and pregnancy questions have only the flag, and PastWeightReductionTrials
    /// has only text. The generic argument makes MP_DietHistoryFollowupViewModel the row type of
    /// this page's follow-ups.
    /// </summary>
    public class MP_DietHistoryViewModel : BaseMedicalPageModel<MP_DietHistoryFollowupViewModel>
    {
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
        public bool? HaveIrregularMenstrualCycle { get; set; }
        public bool? CurrentlyPregnantOrBreastfeeding { get; set; }
        public string PastWeightReductionTrials { get; set; }
    }

    /// <summary>
    /// One dated measurement visit: weight and body circumferences are nullable doubles, so a visit
    /// can leave any of them empty.
    /// </summary>
    public class MP_DietHistoryFollowupViewModel
    {
        public int? MP_DietHistoryFollowupId { get; set; }
        public int? Code { get; set; }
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

namespace DoctorModel.MedicalOperationSection.CosmeticSection.Lookup
{
    public class MP_CosmeticProcedureTypeViewModel : ICodeInterface
    {
        public int? MP_CosmeticProcedureTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
    }
}

namespace DoctorModel.MedicalOperationSection.PrescriptionSection
{
    public class PrescriptionViewModel : ICodeInterface
    {
        public int? PrescriptionId { get; set; }
        public int? Code { get; set; }
        /// <summary>
        /// MedicalOperationId is a plain int, so every prescription belongs to exactly one medical
        /// operation.
        /// </summary>
        public int MedicalOperationId { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Starts as an empty list, so a prescription built in code has a list to add items to
        /// straight away.
        /// </summary>
        public List<PrescriptionItemViewModel> PrescriptionItem { get; set; } = new();
    }

    /// <summary>
    /// One medicine of a prescription; the medicine's and dose's names are read-only.
    /// </summary>
    public class PrescriptionItemViewModel
    {
        public int? PrescriptionItemId { get; set; }
        /// <summary>
        /// MedicineId is required as a plain int, while MedicineDoseId may be null, so an item can
        /// name a medicine without a dose.
        /// </summary>
        public int MedicineId { get; set; }
        public int? MedicineDoseId { get; set; }
        public string Notes { get; set; }
        public string MedicineTitle { get; set; }
        public string MedicineTradeName { get; set; }
        public string MedicineDoseName { get; set; }
    }
}
