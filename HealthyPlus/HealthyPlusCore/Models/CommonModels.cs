/*
 * Request and response shapes that the services exchange with their callers. Search filters extend
 * BaseSearchModel's paging fields. View models for clinics, devices, operations and patient files
 * carry a nullable Code through ICodeInterface. Token and password models support sign-in.
 * StockConsumptionSearchModel feeds StockConsumptionCommonHelper.Search, which answers with a
 * SearchResponseViewModel.
 */
using HealthyPlusCore.Enums;
using HealthyPlusCore.Interface;

namespace HealthyPlusCore.Models
{
    /// <summary>
    /// One page of a search: Total counts every match, Data holds the page.
    /// </summary>
    public class SearchResponseViewModel
    {
        /// <summary>
        /// Search counts this before Skip and Take, so it gives the number of every match and not
        /// the size of the page.
        /// </summary>
        public int Total { get; set; }
        /// <summary>
        /// Typed as object so that each search can return its own projection. Stock search fills it
        /// with a list of anonymous objects that hold nested Doctor and Drug pairs.
        /// </summary>
        public object Data { get; set; }
    }

    /// <summary>
    /// Paging base of the search models that derive from it. Each derived model adds its own
    /// filters next to these two fields.
    /// </summary>
    public class BaseSearchModel
    {
        /// <summary>
        /// Applied after ordering: Skip 20 with Take 10 returns the 21st to 30th matches.
        /// </summary>
        public int Skip { get; set; }
        /// <summary>
        /// A Take of 0 yields an empty Data while Total still counts every match. The stock search
        /// applies no upper bound to this value.
        /// </summary>
        public int Take { get; set; }
    }

    public class SuggestSearchModel : BaseSearchModel
    {
        public string Term { get; set; }
        public int? MedicalOperationTypeId { get; set; }
    }
}

namespace HealthyPlusCore.Models.BookingSection
{
    public class BookingSearchModel : BaseSearchModel
    {
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int? DoctorId { get; set; }
        public int? PatientId { get; set; }
        public int? BookingStatusId { get; set; }
    }

    public class BookingStatusViewModel
    {
        public int? BookingStatusId { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
    }
}

namespace HealthyPlusCore.Models.ClinicSection
{
    public class ClinicViewModel
    {
        public int? ClinicId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }

    public class ClinicBranchViewModel
    {
        public int? ClinicBranchId { get; set; }
        public string Name { get; set; }
    }
}

namespace HealthyPlusCore.Models.ClinicSection.ClinicConfig
{
    /// <summary>
    /// The clinic's settings for its doctors (ClinicConfigTypeEnum.DoctorConfig).
    /// </summary>
    public class DoctorConfig
    {
        /// <summary>
        /// UserInterfaceService.Check seeds a clinic's DoctorConfig row with the JSON "{}", so a
        /// newly created row sets neither property.
        /// </summary>
        public bool EnableLogin { get; set; }
        public bool ShowPatientNumber { get; set; }
    }
}

namespace HealthyPlusCore.Models.DeviceSection
{
    public class DeviceViewModel
    {
        public int? DeviceId { get; set; }
        public string Name { get; set; }
        public int? DeviceTypeId { get; set; }
    }
}

namespace HealthyPlusCore.Models.OperationSection
{
    public class OperationViewModel : ICodeInterface
    {
        public int? OperationId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
        public double Cost { get; set; }
        public bool IsActive { get; set; }
        public bool IsLock { get; set; }
        public bool RelatedToTime { get; set; }
        public int? OperationTypeId { get; set; }
        public int? OperationCategoryId { get; set; }
    }

    public class OperationCategoryViewModel : ICodeInterface
    {
        public int? OperationCategoryId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
    }

    public class OperationSearchModel : BaseSearchModel
    {
        public string Name { get; set; }
        public int? Code { get; set; }
        public int? OperationCategoryId { get; set; }
        public bool? IsActive { get; set; }
    }
}

namespace HealthyPlusCore.Models.StockTransactionSection
{
    public class StockConsumptionSearchModel : BaseSearchModel
    {
        /// <summary>
        /// A null list means any doctor. An empty list matches no row, because Contains on an empty
        /// list is never true.
        /// </summary>
        public List<int> DoctorList { get; set; }
        public int? DrugId { get; set; }
        /// <summary>
        /// Search overwrites this on the caller's model with 00:00:00 of the same day, and DateTo
        /// with 23:59:59. A null bound leaves that side of the range open.
        /// </summary>
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }
}

namespace HealthyPlusCore.Models.PatientSection
{
    public class PatientSearchModel : BaseSearchModel
    {
        public string Name { get; set; }
        public string Mobile { get; set; }
        public int? Code { get; set; }
    }

    public class PatientSummarySearchModel
    {
        public int PatientId { get; set; }
        public PatientSummaryTypeEnum Type { get; set; }
    }

    public class PatientFileViewModel : ICodeInterface
    {
        public int? PatientFileId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int PatientId { get; set; }
        public int? MedicalOperationId { get; set; }
        public int? OperationRecordId { get; set; }
    }

    public class PatientFileSearchModel : BaseSearchModel
    {
        public int? PatientId { get; set; }
        public int? MedicalOperationId { get; set; }
        public string Name { get; set; }
    }
}

namespace HealthyPlusCore.Models.Security
{
    /// <summary>
    /// The signing settings, from the host's configuration; expirations count days.
    /// </summary>
    public class TokenManagement
    {
        public string Secret { get; set; }
        public string Issuer { get; set; }
        public int AccessExpiration { get; set; }
        public int RefreshExpiration { get; set; }
    }

    public class TokenRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class IsValidUserModel
    {
        public bool IsValidUser { get; set; }
        public string UserId { get; set; }
        public int ClinicId { get; set; }
        public object User { get; set; }
    }

    public class IsAuthenticatedModel
    {
        public bool IsAuthenticated { get; set; }
        public string Message { get; set; }
        public IsValidUserModel IsValidUserModel { get; set; }
        public DoctorModel.DoctorAccessToken AccessToken { get; set; }
    }

    public class RefreshTokenDto
    {
        public string Token { get; set; }
        public DateTime IssuedUtc { get; set; }
        public DateTime ExpiresUtc { get; set; }
    }

    public class GetRefreshTokenModel
    {
        public HealthyPlusModel.MedicalStaffSection.DoctorRefreshToken RefreshToken { get; set; }
        public HealthyPlusModel.MedicalStaffSection.DoctorUser DoctorUser { get; set; }
    }

    public class ChangePassword
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
