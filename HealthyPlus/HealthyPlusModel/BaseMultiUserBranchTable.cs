using HealthyPlusCore.Enums;
using HealthyPlusModel.Interface;

namespace HealthyPlusModel
{
    /// <summary>
    /// Base of the rows that a doctor or a secretary may write in one branch of a clinic.
    /// </summary>
    public abstract class BaseMultiUserBranchTable : IClinicInterface, IUserOperationInterface
    {
        public int ClinicId { get; set; }
        public int Code { get; set; }
        public int ClinicBranchId { get; set; }
        public UserTypeEnum CreatedByType { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    /// <summary>
    /// Base of the clinic rows with a code and creation and modification stamps.
    /// </summary>
    public abstract class BaseClinicTable : IClinicInterface, IUserOperationInterface
    {
        public int ClinicId { get; set; }
        public int Code { get; set; }
        public string CreatedId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedId { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
}
