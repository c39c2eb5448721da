namespace HealthyPlusCore.Enums
{
    public enum UserTypeEnum
    {
        Doctor = 1,
        Secretary = 2
    }

    /// <summary>
    /// The kinds of a clinic's configuration rows; TypeId of ClinicConfig.
    /// </summary>
    public enum ClinicConfigTypeEnum
    {
        DoctorConfig = 1
    }

    public enum PatientSummaryTypeEnum
    {
        Basic = 1
    }

    public enum MedicalSpecialityEnum
    {
        Cosmetic = 1,
        Dietetics = 2,
        Gynecology = 3,
        Infertility = 4
    }
}

namespace HealthyPlusCore.Enums.Table
{
    /// <summary>
    /// The kinds of medical operation; MedicalOperationTypeId of MedicalOperation.
    /// </summary>
    public enum MedicalOperationTypeEnum
    {
        Procedure = 1,
        Laser = 2,
        MP_AntenatalCare = 3,
        MP_DietHistory = 4,
        MP_FollowUpInfertility = 5,
        MP_InfertilitySheet = 6
    }
}
