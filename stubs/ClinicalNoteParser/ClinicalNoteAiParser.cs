// Stand-in for the remote AI service behind IClinicalNoteAiParser, which cannot be had here. It
// understands no language: it reads the note's own "Label: value" lines into fields and leaves
// every other line out.
using HealthyPlusCore.Models.MedicalOperationSection;

namespace HealthyPlusCore.Models.SystemSection
{
    public class ClinicalNoteAiParser : IClinicalNoteAiParser
    {
        public Task<ParseClinicalNoteResult> ParseAsync(ParseClinicalNoteRequest request)
        {
            var result = new ParseClinicalNoteResult();
            foreach (var line in (request.Note ?? string.Empty).Split('\n'))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                {
                    result.Fields[line[..colon].Trim()] = line[(colon + 1)..].Trim();
                }
            }
            return Task.FromResult(result);
        }
    }
}
