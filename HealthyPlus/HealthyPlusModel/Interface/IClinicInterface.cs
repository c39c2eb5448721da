namespace HealthyPlusModel.Interface
{
    /// <summary>
    /// A row that belongs to one clinic and carries a code numbered per clinic.
    /// </summary>
    public interface IClinicInterface
    {
        int ClinicId { get; set; }
        int Code { get; set; }
    }

    /// <summary>
    /// A clinic row with a name that must be unique within the clinic (the lookup lists).
    /// </summary>
    public interface INameInterface : IClinicInterface
    {
        string Name { get; set; }
    }

    /// <summary>
    /// Creation and modification stamps of a row.
    /// </summary>
    public interface IUserOperationInterface
    {
        string CreatedId { get; set; }
        DateTime CreatedDate { get; set; }
        string ModifiedId { get; set; }
        DateTime? ModifiedDate { get; set; }
    }

    /// <summary>
    /// A row that belongs to one medical operation.
    /// </summary>
    public interface IMedicalOperationInterface
    {
        int MedicalOperationId { get; set; }
        MedicalOperationSection.MedicalOperation MedicalOperation { get; set; }
    }
}
