/*
 * Patient entities and their lookups. Patient keeps four name parts alongside FullName and
 * SearchName, contact details, and optional keys to place, source, classification and surname
 * lists. PatientFile records a stored file for a patient and can also tie it to a medical
 * operation or an operation record. The place-like lookups share two name columns through
 * BasePlace, while classifications and surnames belong to one clinic.
 */
using HealthyPlusModel.PatientSection.Lookup;

namespace HealthyPlusModel.PatientSection
{
    public class Patient : BaseClinicTable
    {
        public int PatientId { get; set; }
        public string FirstName { get; set; }
        public string SecondName { get; set; }
        public string ThirdName { get; set; }
        public string FourthName { get; set; }
        /// <summary>
        /// The parts and FullName are separate columns; nothing in this class builds one from the
        /// others, so they must be kept in step when a name changes.
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// FullName in the normalised form of BaseCommonHelper.SearchName.
        /// </summary>
        public string SearchName { get; set; }
        /// <summary>
        /// Identity card number and contact fields are plain strings, with no format checks in the
        /// class.
        /// </summary>
        public string IdentityCardNumber { get; set; }
        public string Address { get; set; }
        public string Mobile { get; set; }
        public string Mobile2 { get; set; }
        public string Note { get; set; }
        public string Email { get; set; }
        public string BloodType { get; set; }
        /// <summary>
        /// No navigation property for gender; the other lookup ids below each have one.
        /// </summary>
        public int? GenderId { get; set; }
        /// <summary>
        /// Nullable, so a patient can be stored without a birthdate.
        /// </summary>
        public DateTime? Birthdate { get; set; }
        /// <summary>
        /// Every place key is nullable, so each level can be set or left empty on its own.
        /// </summary>
        public int? CountryId { get; set; }
        public Country Country { get; set; }
        public int? TownId { get; set; }
        public Town Town { get; set; }
        public int? StateId { get; set; }
        public State State { get; set; }
        public int? TownshipId { get; set; }
        public Township Township { get; set; }
        public int? HeardAboutUsId { get; set; }
        public HeardAboutUs HeardAboutUs { get; set; }
        public int? PatientClassificationId { get; set; }
        public PatientClassification PatientClassification { get; set; }
        public int? SurnameId { get; set; }
        public Surname Surname { get; set; }
    }

    /// <summary>
    /// A file stored for a patient; Path is where it lies under the site's root.
    /// </summary>
    public class PatientFile : BaseClinicTable
    {
        /// <summary>
        /// Both links are nullable: a file can belong to the patient alone, to a medical operation,
        /// or to an operation record, whose PatientFile collection holds it.
        /// </summary>
        public int PatientFileId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int PatientId { get; set; }
        public int? MedicalOperationId { get; set; }
        public int? OperationRecordId { get; set; }
    }
}

namespace HealthyPlusModel.PatientSection.Lookup
{
    /// <summary>
    /// Abstract and keyless; each subclass adds its own key.
    /// </summary>
    public abstract class BasePlace
    {
        public string NameAr { get; set; }
        public string NameEn { get; set; }
    }

    public class Country : BasePlace { public int CountryId { get; set; } }

    public class Town : BasePlace { public int TownId { get; set; } }

    public class State : BasePlace { public int StateId { get; set; } }

    public class Township : BasePlace { public int TownshipId { get; set; } }

    /// <summary>
    /// Reuses the two name columns of BasePlace.
    /// </summary>
    public class HeardAboutUs : BasePlace { public int HeardAboutUsId { get; set; } }

    /// <summary>
    /// Per clinic, with Icon and Color kept as strings.
    /// </summary>
    public class PatientClassification
    {
        public int PatientClassificationId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Color { get; set; }
    }

    /// <summary>
    /// Per clinic, referred to from Patient through SurnameId.
    /// </summary>
    public class Surname
    {
        public int SurnameId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
}
