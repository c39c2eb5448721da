/*
 * Checks patient file addresses and search within one clinic. It also checks clinical note parsing
 * through MedicalOperationService with the line-splitting ClinicalNoteAiParser, including how a
 * failure is logged and rethrown.
 */
using DoctorService.MedicalOperationSection;
using DoctorService.PatientSection;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusCore.Models.SystemSection;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace DoctorService.Tests
{
    public class PatientFileAndNoteTests
    {
        [Fact]
        public async Task PatientFilesAreStoredAddressedAndSearchedWithinTheClinic()
        {
            using var t = new TestDb();
            var service = new PatientFileService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor);
            // One stored path starts with a slash and the others do not; the address built for
            // this one shows that the slash is trimmed.
            var scan = await service.Insert(new PatientFileViewModel { Name = "Scan", Path = "/files/7/scan.pdf", PatientId = 7, MedicalOperationId = 3 }, 1, "user-1");
            await service.Insert(new PatientFileViewModel { Name = "Lab report", Path = "files/7/lab.pdf", PatientId = 7 }, 1, "user-1");
            await service.Insert(new PatientFileViewModel { Name = "Scan of another patient", Path = "files/8/scan.pdf", PatientId = 8 }, 1, "user-1");
            var foreign = await service.Insert(new PatientFileViewModel { Name = "Scan", Path = "files/9/scan.pdf", PatientId = 9 }, 2, "user-2");

            var request = new DefaultHttpContext().Request;
            request.Scheme = "https";
            request.Host = new HostString("clinic.test", 8443);
            request.PathBase = "/api";
            Assert.Equal("https://clinic.test:8443/api/files/7/scan.pdf", await service.GetURLByPatientFileID(scan.PatientFileId.Value, request, 1, "user-1"));
            // A file of clinic 2 gets no address when asked from clinic 1.
            Assert.Null(await service.GetURLByPatientFileID(foreign.PatientFileId.Value, request, 1, "user-1"));

            var byPatient = await service.Search(new PatientFileSearchModel { PatientId = 7, Take = 1 }, 1, "user-1");
            // With Take 1, Total still counts both of patient 7's files, and only one row is
            // returned.
            Assert.Equal(2, byPatient.Total);
            Assert.Single((List<PatientFileViewModel>)byPatient.Data);
            // 'sCA' matches 'Scan' regardless of case; operation 3 narrows the result to the first
            // scan, leaving out the other patient's scan and clinic 2's file.
            var byOperationAndName = await service.Search(new PatientFileSearchModel { MedicalOperationId = 3, Name = "sCA", Take = 10 }, 1, "user-1");
            Assert.Equal(scan.PatientFileId, Assert.Single((List<PatientFileViewModel>)byOperationAndName.Data).PatientFileId);
        }

        [Fact]
        public async Task ClinicalNoteLinesComeBackAsFieldsAndAParserFailureIsLoggedAndRethrown()
        {
            using var t = new TestDb();
            var helper = new MedicalOperationCommonHelper(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor);
            var service = new MedicalOperationService(t.Db, t.ExternalLog, t.Mapper, helper, new ClinicalNoteAiParser(), t.ErrorLogger, t.Accessor);

            var result = await service.ParseClinicalNote(new ParseClinicalNoteRequest { Note = "Complaint: headache\nBP: 120/80\nseen in the morning" }, 1, "user-1");
            // The third line has no colon, so only Complaint and BP come back, each value trimmed.
            Assert.Equal(new Dictionary<string, string> { ["Complaint"] = "headache", ["BP"] = "120/80" }, result.Fields);

            // A null request makes ParseClinicalNote throw NullReferenceException, and the single
            // log entry shows the error was logged once before being rethrown.
            await Assert.ThrowsAsync<NullReferenceException>(() => service.ParseClinicalNote(null, 1, "user-1"));
            Assert.Single(t.Log.Entries);
        }
    }
}
