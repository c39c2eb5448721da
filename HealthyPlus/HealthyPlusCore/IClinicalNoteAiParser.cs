using HealthyPlusCore.Models.MedicalOperationSection;

namespace HealthyPlusCore.Models.SystemSection
{
    /// <summary>
    /// Reads a free-text clinical note into fields.
    /// </summary>
    public interface IClinicalNoteAiParser
    {
        Task<ParseClinicalNoteResult> ParseAsync(ParseClinicalNoteRequest request);
    }
}
