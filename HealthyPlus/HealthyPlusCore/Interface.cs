using HealthyPlusCore.Models.MedicalOperationSection;

namespace HealthyPlusCore.Interface
{
    /// <summary>
    /// A view model with the record's per-clinic code; null before it is stored.
    /// </summary>
    public interface ICodeInterface
    {
        int? Code { get; set; }
    }

    /// <summary>
    /// A medical sheet page: its operation, its follow-up rows (T) and the operation's files.
    /// </summary>
    public interface IMedicalExtendedFollowupInterface<T>
    {
        int? MedicalOperationId { get; set; }
        MedicalOperationViewModel MedicalOperation { get; set; }
        List<T> Followup { get; set; }
        object PatientFiles { get; set; }
    }

    /// <summary>
    /// Read, insert and delete of one medical operation with its follow-up rows (T2), answered as
    /// the page model T3.
    /// </summary>
    public interface IBaseMedicalFollowupService<T1, T2, T3>
    {
        Task<T3> GetById(int id, int clinicId, string doctorUserId);
        Task<T3> Insert(T3 model, int clinicId, string doctorUserId);
        Task<bool> Delete(int id, int clinicId, string doctorUserId);
    }
}
