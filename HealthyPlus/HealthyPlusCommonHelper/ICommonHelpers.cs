/*
 * Contracts of the clinic-scoped helpers; every method takes the id of the clinic it works in.
 * Search methods answer with a SearchResponseViewModel, which holds a total and one page of rows,
 * while lookups, views and summaries answer with plain objects. The cosmetic procedure and laser
 * contracts have the same shape, a view and an edit of a follow-up sheet, and both are implemented
 * on BaseMedicalFollowupCommonHelper.
 */
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.BookingSection;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusCore.Models.OperationSection;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusCore.Models.StockTransactionSection;
using HealthyPlusModel.MedicalOperationSection;

namespace HealthyPlusCommonHelper
{
    public interface IUserInterfaceService
    {
        /// <summary>
        /// Makes sure the clinic has a configuration row of every kind.
        /// </summary>
        Task Check(int clinicId);
    }
}

namespace HealthyPlusCommonHelper.MedicalStaffSection
{
    public interface IDoctorCommonHelper
    {
        /// <summary>
        /// The doctors of includeIds (comma-separated) first, then up to 20 of the clinic's doctors
        /// matching term.
        /// </summary>
        Task<object> SearchByTerm(string term, string includeIds, int clinicId, bool showMobile);
    }
}

namespace HealthyPlusCommonHelper.BookingSection
{
    public interface IBookingCommonHelper
    {
        /// <summary>
        /// ascending orders by booking date; when clinicBranchId is given, it limits the list to
        /// one branch.
        /// </summary>
        Task<SearchResponseViewModel> Search(BookingSearchModel model, int clinicId, bool showPatientMobile, bool ascending, int? clinicBranchId);
    }
}

namespace HealthyPlusCommonHelper.PatientSection
{
    public interface IPatientCommonHelper
    {
        /// <summary>
        /// Returns patients without their mobiles, although Mobile can still be used as a filter.
        /// </summary>
        Task<SearchResponseViewModel> Search(PatientSearchModel model, int clinicId);

        /// <summary>
        /// The counts and latest dates come from the clinic's medical operations and operation
        /// records.
        /// </summary>
        Task<object> PatientSummary(PatientSummarySearchModel model, int clinicId);
    }
}

namespace HealthyPlusCommonHelper.OperationSection
{
    public interface IOperationCommonHelper
    {
        /// <summary>
        /// Name matching ignores case, and the list shows the most recently created operations
        /// first.
        /// </summary>
        Task<SearchResponseViewModel> Search(OperationSearchModel model, int clinicId);
    }
}

namespace HealthyPlusCommonHelper.StockConsumptionSection
{
    public interface IStockConsumptionCommonHelper
    {
        Task<SearchResponseViewModel> Search(StockConsumptionSearchModel model, int clinicId);
    }
}

namespace HealthyPlusCommonHelper.MedicalOperationSection
{
    public interface IMedicalOperationCommonHelper
    {
        /// <summary>
        /// Stores a new operation of the given type for the clinic and answers it with its id.
        /// </summary>
        Task<MedicalOperation> InsertMedicalOperation(MedicalOperation entity, MedicalOperationTypeEnum type, UserTypeEnum userType, int clinicId, string userId);

        /// <summary>
        /// Changes the clinic's operation of model.MedicalOperationId; throws when there is none.
        /// </summary>
        Task<MedicalOperation> EditMedicalOperation(MedicalOperationViewModel model, UserTypeEnum userType, int clinicId, string userId);

        /// <summary>
        /// The date filters are widened to whole days, and the list shows the newest operation
        /// first.
        /// </summary>
        Task<SearchResponseViewModel> Search(MedicalOperationSearchModel model, int clinicId, bool showPatientMobile);
    }
}

namespace HealthyPlusCommonHelper.MedicalOperationSection.CosmeticSection
{
    public interface IMP_CosmeticProcedureCommonHelper
    {
        /// <summary>
        /// Answers with the operation and its follow-up rows; throws when the clinic has no such
        /// operation.
        /// </summary>
        Task<object> View(int id, int clinicId, bool showPatientMobile);

        /// <summary>
        /// Updates, adds and deletes follow-up rows in one save; userType is stamped only on new
        /// rows.
        /// </summary>
        Task Edit(MP_CosmeticProcedurePageModel pageModel, int medicalOperationId, UserTypeEnum userType, int clinicId, string userId);
    }

    /// <summary>
    /// The same contract as the cosmetic procedure helper, over laser sessions.
    /// </summary>
    public interface IMP_LaserCommonHelper
    {
        Task<object> View(int id, int clinicId, bool showPatientMobile);

        Task Edit(MP_LaserPageModel pageModel, int medicalOperationId, UserTypeEnum userType, int clinicId, string userId);
    }
}
