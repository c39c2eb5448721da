/*
 * Entities for the clinic's medical staff. Doctor and DoctorUser point at each other by separate
 * keys: Doctor.UserId holds the string DoctorUser.Id, and DoctorUser.DoctorId holds the int
 * Doctor.DoctorId. Either row can be saved first and the other linked afterwards. Specialities are
 * stored as enum values, and MedicalOperationTypeMedicalSpeciality pairs a speciality enum with an
 * operation type enum.
 */
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;

namespace HealthyPlusModel.MedicalStaffSection
{
    public class Doctor
    {
        public int DoctorId { get; set; }
        public int ClinicId { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
        public int? GenderId { get; set; }
        public string Degree { get; set; }
        public string Mobile { get; set; }
        public string Telephone { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Two per-doctor switches stored with the doctor row, not with the account.
        /// </summary>
        public bool IsDoctorAdmin { get; set; }
        public bool ShowClinicPatients { get; set; }
        /// <summary>
        /// Id of the doctor's user account (DoctorUser.Id).
        /// </summary>
        public string UserId { get; set; }
        public DoctorUser DoctorUser { get; set; }
        /// <summary>
        /// Starts empty, so a new doctor can get specialities added without a null check.
        /// </summary>
        public ICollection<DoctorMedicalSpeciality> DoctorMedicalSpeciality { get; set; } = new List<DoctorMedicalSpeciality>();
    }

    /// <summary>
    /// A doctor's sign-in account.
    /// </summary>
    public class DoctorUser
    {
        /// <summary>
        /// String key; the example sets it to a new GUID in text form.
        /// </summary>
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        /// <summary>
        /// Holds a hash, not the password; the example fills it with IdentityHelper.HashPassword.
        /// </summary>
        public string PasswordHash { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// ClinicId and DoctorId are repeated on the account, so the clinic can be read without
        /// loading the doctor.
        /// </summary>
        public int ClinicId { get; set; }
        public int DoctorId { get; set; }
        public Doctor Doctor { get; set; }
        public string Photo { get; set; }
        public bool EnableDoctorToShowPatientNumber { get; set; }
    }

    public class DoctorRefreshToken
    {
        /// <summary>
        /// String key; DoctorId here is a string holding a DoctorUser.Id, not the int
        /// Doctor.DoctorId.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Id of the doctor user the token was issued to.
        /// </summary>
        public string DoctorId { get; set; }
        public string Token { get; set; }
        public DateTime IssuedUtc { get; set; }
        public DateTime ExpiresUtc { get; set; }
    }

    public class DoctorMedicalSpeciality
    {
        public int DoctorMedicalSpecialityId { get; set; }
        public int DoctorId { get; set; }
        /// <summary>
        /// One row per speciality, so a doctor with several specialities has several rows.
        /// </summary>
        public MedicalSpecialityEnum MedicalSpeciality { get; set; }
    }

    /// <summary>
    /// Which medical operation types a speciality works with.
    /// </summary>
    public class MedicalOperationTypeMedicalSpeciality
    {
        public int MedicalOperationTypeMedicalSpecialityId { get; set; }
        public MedicalSpecialityEnum MedicalSpeciality { get; set; }
        public MedicalOperationTypeEnum MedicalOperationType { get; set; }
    }

    /// <summary>
    /// Only a name and a clinic; OperationRecord refers to it through an optional NurseId.
    /// </summary>
    public class Nurse
    {
        public int NurseId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
}
