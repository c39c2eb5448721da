/*
 * Runs the medical sheet services end to end against a test database: diet history, antenatal
 * care, follow-up infertility and infertility sheets, cosmetic procedures, laser sessions,
 * cosmetic procedure types, prescriptions and the infertility lookups. Most sheet tests follow one
 * pattern. Arrange seeds clinic 1, and a sheet is inserted with a new MedicalOperation and two
 * child rows. The sheet is then read back, and it is edited by changing one row, deleting another
 * through Followup_Deleted and adding a new one. Finally it is deleted, with checks along the way
 * that clinic 2 sees nothing. The sheet services are given a MedicalOperationCommonHelper built by
 * Ops over the same context.
 */
using System.Text.Json;
using DoctorModel.MedicalOperationSection.CosmeticSection.Lookup;
using DoctorModel.MedicalOperationSection.DietSection;
using DoctorModel.MedicalOperationSection.PrescriptionSection;
using DoctorService.MedicalOperationSection.AntenatalSection;
using DoctorService.MedicalOperationSection.CosmeticSection;
using DoctorService.MedicalOperationSection.DietSection;
using DoctorService.MedicalOperationSection.InfertilitySection;
using DoctorService.MedicalOperationSection.InfertilitySection.Lookup;
using DoctorService.MedicalOperationSection.PrescriptionSection;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusCommonHelper.MedicalOperationSection.CosmeticSection;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.AntenatalSection;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel.MedicalOperationSection.DietSection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.MedicineSection;
using HealthyPlusModel.PatientSection;
using Xunit;

namespace DoctorService.Tests
{
    public class MedicalSheetTests
    {
        /// <summary>
        /// One fixed day for every seeded and inserted operation.
        /// </summary>
        static readonly DateTime Day = new(2025, 3, 1);
        /// <summary>
        /// User id of the seeded doctor account; ids such as sec-1 match no DoctorUser row, and the
        /// antenatal test expects such a user to be recorded as a secretary.
        /// </summary>
        const string Doc = "doc-1";

        /// <summary>
        /// Ids of the seeded rows: the first branch, the doctor without an account, the signed-in
        /// doctor, the patient and the earlier visit.
        /// </summary>
        record World(int Branch, int FirstDoctor, int Doctor, int Patient, int Visit);

        /// <summary>
        /// Clinic 1: two branches, a doctor with no account, then the doctor signed in as "doc-1",
        /// a patient and an earlier visit (so operation ids and sheet ids differ).
        /// </summary>
        static World Arrange(TestDb t)
        {
            // Main is added before Second, and sheets inserted without a branch are expected to
            // end up on this first branch.
            var branch = t.Add(new ClinicBranch { ClinicId = 1, Name = "Main" });
            t.Add(new ClinicBranch { ClinicId = 1, Name = "Second" });
            // Seeded before the signed-in doctor, so it is the clinic's first doctor, the one
            // expected when a secretary inserts an antenatal sheet.
            var first = t.Add(new Doctor { ClinicId = 1, Code = 1, Name = "First" });
            var doctor = t.Add(new Doctor { ClinicId = 1, Code = 2, Name = "Signed in" });
            // The account links doc-1 to the second doctor, and the doctor's UserId links back;
            // SaveChanges writes that UserId, which is set only after the doctor was added.
            t.Add(new DoctorUser { Id = Doc, UserName = "doc1", ClinicId = 1, DoctorId = doctor.DoctorId });
            doctor.UserId = Doc;
            t.Db.SaveChanges();
            var patient = t.Add(new Patient { ClinicId = 1, Code = 1, FullName = "Sara Ali", Mobile = "0100" });
            var visit = t.Add(new MedicalOperation { ClinicId = 1, Code = 1, MedicalOperationTypeId = (int)MedicalOperationTypeEnum.Procedure, PatientId = patient.PatientId, DoctorId = doctor.DoctorId, ClinicBranchId = branch.ClinicBranchId, OperationDate = Day });
            return new World(branch.ClinicBranchId, first.DoctorId, doctor.DoctorId, patient.PatientId, visit.MedicalOperationId);
        }

        /// <summary>
        /// The helper shares t.Db with the service it is handed to.
        /// </summary>
        static MedicalOperationCommonHelper Ops(TestDb t) => new(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor);

        /// <summary>
        /// Only the patient, date and notes are set, with no doctor, branch or type, so the
        /// services have to fill those in, and AssertOperation checks them.
        /// </summary>
        static MedicalOperationViewModel NewOperation(World w) => new() { PatientId = w.Patient, OperationDate = Day, Notes = "first visit" };

        /// <summary>
        /// A null branchId skips the branch check, which the laser test relies on.
        /// </summary>
        static void AssertOperation(MedicalOperationViewModel op, MedicalOperationTypeEnum type, int doctorId, int? branchId)
        {
            Assert.Equal((int)type, op.MedicalOperationTypeId);
            Assert.Equal(doctorId, op.DoctorId);
            if (branchId != null) Assert.Equal(branchId, op.ClinicBranchId);
        }

        /// <summary>
        /// The operation, its sheet and its rows are gone from the database.
        /// </summary>
        static void AssertDeleted<T>(TestDb t, int id) where T : BaseMedicalOperationTable
        {
            // A fresh context reads the database itself rather than entities still tracked by the
            // service's context.
            using var db = t.NewContext();
            Assert.False(db.MedicalOperations.Any(s => s.MedicalOperationId == id));
            // T is the child row type, so this also checks that the rows keyed by the operation id
            // are gone.
            Assert.False(db.Set<T>().Any(s => s.MedicalOperationId == id));
        }

        [Fact]
        public async Task DietHistorySheetIsInsertedReadEditedAndDeleted()
        {
            using var t = new TestDb();
            var w = Arrange(t);
            var s = new MP_DietHistoryService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t));

            // Inserted for clinic 1 by the signed-in doctor, so the operation is expected to take
            // that doctor and the first branch; the two Followup rows are stored with the sheet.
            var sheet = await s.Insert(new MP_DietHistoryViewModel { MedicalOperation = NewOperation(w), CaffeineDaily = "2 cups", Followup = [new() { Weight = 90 }, new() { Weight = 88 }] }, 1, Doc);
            var id = sheet.MedicalOperationId.Value;
            AssertOperation(sheet.MedicalOperation, MedicalOperationTypeEnum.MP_DietHistory, w.Doctor, w.Branch);
            Assert.Equal("2 cups", sheet.CaffeineDaily);
            Assert.Equal(new double?[] { 90, 88 }, sheet.Followup.Select(f => f.Weight));
            // Reading the sheet from clinic 2 returns null.
            Assert.Null(await s.GetById(id, 2, Doc));

            sheet.CaffeineDaily = "none";
            sheet.Followup[0].Weight = 87;
            // The edit changes row 0 in place, lists row 1's id in Followup_Deleted and drops it
            // from Followup, then adds a row without an id; the weights come back as 87 and 85, in
            // that order.
            sheet.Followup_Deleted = [sheet.Followup[1].MP_DietHistoryFollowupId.Value];
            sheet.Followup = [sheet.Followup[0], new() { Weight = 85 }];
            var edited = await s.Edit(sheet, 1, Doc);
            Assert.Equal("none", edited.CaffeineDaily);
            Assert.Equal(new double?[] { 87, 85 }, edited.Followup.Select(f => f.Weight));

            // A delete from clinic 2 returns false and leaves the sheet for the real delete on the
            // next line.
            Assert.False(await s.Delete(id, 2, Doc));
            Assert.True(await s.Delete(id, 1, Doc));
            AssertDeleted<MP_DietHistoryFollowup>(t, id);
            // Checks the sheet table itself, since AssertDeleted looked only at the operation and
            // the child rows.
            Assert.Empty(t.NewContext().MP_DietHistories);
        }

        [Fact]
        public async Task AntenatalCareSheetOfASecretaryTakesTheClinicsFirstDoctorAndBranch()
        {
            using var t = new TestDb();
            var w = Arrange(t);
            var s = new MP_AntenatalCareService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t));

            // Inserted by sec-1, who has no doctor account, so the operation is expected to take
            // the clinic's first doctor and the first branch.
            var sheet = await s.Insert(new MP_AntenatalCarePageModel { MedicalOperation = NewOperation(w), GPA = "G2P1", Followup = [new() { VisitNumber = 1, BP = "120/80" }, new() { VisitNumber = 2 }] }, 1, "sec-1");
            var id = sheet.MedicalOperationId.Value;
            AssertOperation(sheet.MedicalOperation, MedicalOperationTypeEnum.MP_AntenatalCare, w.FirstDoctor, w.Branch);
            // The sheet records who created it as a Secretary.
            Assert.Equal(UserTypeEnum.Secretary, t.NewContext().MP_AntenatalCares.Single().CreatedByType);
            Assert.Equal("G2P1", sheet.GPA);
            Assert.Equal(new int?[] { 1, 2 }, sheet.Followup.Select(f => f.VisitNumber));
            Assert.Null(await s.GetById(id, 2, "sec-1"));

            sheet.GPA = "G3P1";
            sheet.Followup[0].BP = "110/70";
            sheet.Followup_Deleted = [sheet.Followup[1].MP_AntenatalCareVisitId.Value];
            sheet.Followup = [sheet.Followup[0], new() { VisitNumber = 3 }];
            var edited = await s.Edit(sheet, 1, "sec-1");
            Assert.Equal("G3P1", edited.GPA);
            // The visit added on edit has no BP, so the second value is null while the kept visit
            // shows its new BP.
            Assert.Equal(new[] { "110/70", null }, edited.Followup.Select(f => f.BP));
            Assert.Equal(new int?[] { 1, 3 }, edited.Followup.Select(f => f.VisitNumber));

            Assert.True(await s.Delete(id, 1, "sec-1"));
            AssertDeleted<MP_AntenatalCareVisit>(t, id);
            Assert.Empty(t.NewContext().MP_AntenatalCares);
        }

        [Fact]
        public async Task FollowUpInfertilitySheetKeepsItsVisitsTechniques()
        {
            using var t = new TestDb();
            var w = Arrange(t);
            var s = new MP_FollowUpInfertilityService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t));

            // The first visit stores techniques 2 and 5 as a list of ids, and the second visit has
            // none.
            var sheet = await s.Insert(new MP_FollowUpInfertilityPageModel { MedicalOperation = NewOperation(w), Lady = "Mona", Followup = [new() { TechniqueIds = [2, 5], NumberOfTries = 1 }, new() { NumberOfTries = 2 }] }, 1, Doc);
            var id = sheet.MedicalOperationId.Value;
            AssertOperation(sheet.MedicalOperation, MedicalOperationTypeEnum.MP_FollowUpInfertility, w.Doctor, w.Branch);
            Assert.Equal("Mona", sheet.Lady);
            Assert.Equal(new[] { 2, 5 }, sheet.Followup[0].TechniqueIds);
            Assert.Null(await s.GetById(id, 2, Doc));

            sheet.Lady = "Mona A.";
            // Replacing the list with [3] has to drop 2 and 5 rather than add to them, as the
            // check after the edit shows.
            sheet.Followup[0].TechniqueIds = [3];
            sheet.Followup_Deleted = [sheet.Followup[1].MP_FollowUpInfertilityVisitId.Value];
            sheet.Followup = [sheet.Followup[0], new() { NumberOfTries = 3 }];
            var edited = await s.Edit(sheet, 1, Doc);
            Assert.Equal("Mona A.", edited.Lady);
            Assert.Equal(new[] { 3 }, edited.Followup[0].TechniqueIds);
            // Tries 1 and 3 are the kept visit and the new one; the deleted second visit with 2
            // tries is gone.
            Assert.Equal(new int?[] { 1, 3 }, edited.Followup.Select(f => f.NumberOfTries));

            Assert.True(await s.Delete(id, 1, Doc));
            AssertDeleted<MP_FollowUpInfertilityVisit>(t, id);
            Assert.Empty(t.NewContext().MP_FollowUpInfertility);
        }

        [Fact]
        public async Task InfertilitySheetWithItsFolliculometryRows()
        {
            using var t = new TestDb();
            var w = Arrange(t);
            var s = new MP_InfertilitySheetService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t));

            // The folliculometry rows are the child rows of this sheet, each carrying its drugs
            // text.
            var sheet = await s.Insert(new MP_InfertilitySheetPageModel { MedicalOperation = NewOperation(w), HSG = "patent", Followup = [new() { Drugs = "FSH" }, new() { Drugs = "hCG" }] }, 1, Doc);
            var id = sheet.MedicalOperationId.Value;
            AssertOperation(sheet.MedicalOperation, MedicalOperationTypeEnum.MP_InfertilitySheet, w.Doctor, w.Branch);
            Assert.Equal("patent", sheet.HSG);
            Assert.Null(await s.GetById(id, 2, Doc));

            sheet.HSG = "blocked";
            sheet.Followup[0].Drugs = "FSH 150";
            sheet.Followup_Deleted = [sheet.Followup[1].MP_InfertilitySheetFolliculometryId.Value];
            sheet.Followup = [sheet.Followup[0], new() { Drugs = "LH" }];
            var edited = await s.Edit(sheet, 1, Doc);
            Assert.Equal("blocked", edited.HSG);
            // The kept row shows its edited drugs, and the added row replaces the deleted one.
            Assert.Equal(new[] { "FSH 150", "LH" }, edited.Followup.Select(f => f.Drugs));

            Assert.True(await s.Delete(id, 1, Doc));
            AssertDeleted<MP_InfertilitySheetFolliculometry>(t, id);
            Assert.Empty(t.NewContext().MP_InfertilitySheet);
        }

        [Fact]
        public async Task SheetsWithoutOperationOrDoctorStoreNothing()
        {
            using var t = new TestDb();
            var w = Arrange(t);
            Assert.Null(await new MP_DietHistoryService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t)).Insert(new MP_DietHistoryViewModel(), 1, Doc));
            Assert.Null(await new MP_AntenatalCareService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t)).Insert(new MP_AntenatalCarePageModel(), 1, Doc));
            Assert.Null(await new MP_FollowUpInfertilityService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t)).Insert(new MP_FollowUpInfertilityPageModel(), 1, Doc));
            Assert.Null(await new MP_InfertilitySheetService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t)).Insert(new MP_InfertilitySheetPageModel(), 1, Doc));
            // The diet sheet has no clinic fallback: a user who is no doctor must name one.
            Assert.Null(await new MP_DietHistoryService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t)).Insert(new MP_DietHistoryViewModel { MedicalOperation = NewOperation(w) }, 1, "sec-1"));
            // A clinic with no doctor at all has none to fall back on.
            Assert.Null(await new MP_InfertilitySheetService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t)).Insert(new MP_InfertilitySheetPageModel { MedicalOperation = NewOperation(w) }, 3, "sec-1"));

            using var db = t.NewContext();
            // Only the visit from Arrange remains, so no failed insert left an operation or a
            // sheet behind.
            Assert.Equal(w.Visit, db.MedicalOperations.Single().MedicalOperationId);
            Assert.Empty(db.MP_DietHistories);
            Assert.Empty(db.MP_AntenatalCareVisits);
            Assert.Empty(db.MP_FollowUpInfertility);
            Assert.Empty(db.MP_InfertilitySheet);
        }

        [Fact]
        public async Task CosmeticProcedureIsInsertedViewedEditedAndDeleted()
        {
            using var t = new TestDb();
            var w = Arrange(t);
            var helper = new MP_CosmeticProcedureCommonHelper(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor);
            var s = new MP_CosmeticProcedureService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t), helper);
            var op = NewOperation(w);
            // This test sets the branch itself, and the service is expected to keep it.
            op.ClinicBranchId = w.Branch;

            // Cosmetic procedures are expected to be stored as operations of type Procedure, with
            // one Followup row per treated area.
            var page = await s.Insert(new MP_CosmeticProcedurePageModel { MedicalOperation = op, Followup = [new() { Area = "Face" }, new() { Area = "Neck" }] }, 1, Doc);
            var id = page.MedicalOperationId.Value;
            AssertOperation(page.MedicalOperation, MedicalOperationTypeEnum.Procedure, w.Doctor, w.Branch);
            Assert.Equal(new[] { "Face", "Neck" }, page.Followup.Select(f => f.Area));

            // The View result is serialized to JSON and read by property name, so the test depends
            // on those names rather than on a particular type.
            var view = JsonSerializer.SerializeToElement(await s.View(id, 1, Doc));
            Assert.Equal("Sara Ali", view.GetProperty("Patient").GetProperty("FullName").GetString());
            // The patient was seeded with a mobile number, but the view is expected to return it
            // as null.
            Assert.Equal(JsonValueKind.Null, view.GetProperty("Patient").GetProperty("Mobile").ValueKind);
            Assert.Equal("Signed in", view.GetProperty("Doctor").GetProperty("Name").GetString());
            Assert.Equal("Main", view.GetProperty("ClinicBranch").GetProperty("Name").GetString());
            Assert.Equal(2, view.GetProperty("Followup").GetArrayLength());
            // Viewing the sheet from clinic 2 returns null.
            Assert.Null(await s.View(id, 2, Doc));

            page.MedicalOperation.Notes = "second session";
            page.Followup[0].Notes = "filler";
            page.Followup_Deleted = [page.Followup[1].MP_CosmeticProcedureFollowupId.Value];
            page.Followup = [page.Followup[0], new() { Area = "Lips" }];
            var edited = await s.Edit(page, 1, Doc);
            Assert.Equal("second session", edited.MedicalOperation.Notes);
            Assert.Equal(new[] { "Face", "Lips" }, edited.Followup.Select(f => f.Area));
            Assert.Equal("filler", edited.Followup[0].Notes);
            var added = t.NewContext().MP_CosmeticProcedureFollowups.Single(f => f.Area == "Lips");
            // The row added on edit takes the operation's branch and is marked as created by a
            // doctor.
            Assert.Equal((w.Branch, UserTypeEnum.Doctor), (added.ClinicBranchId, added.CreatedByType));

            Assert.True(await s.Delete(id, 1, Doc));
            AssertDeleted<MP_CosmeticProcedureFollowup>(t, id);
        }

        [Fact]
        public async Task LaserSessionIsInsertedViewedEditedAndDeleted()
        {
            using var t = new TestDb();
            var w = Arrange(t);
            var helper = new MP_LaserCommonHelper(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor);
            var s = new MP_LaserService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor, Ops(t), helper);

            var page = await s.Insert(new MP_LaserPageModel { MedicalOperation = NewOperation(w), Followup = [new() { Area = "Legs", Pulses = "300" }, new() { Area = "Arms" }] }, 1, Doc);
            var id = page.MedicalOperationId.Value;
            // No branch is passed here, so the branch of a laser operation is left unchecked.
            AssertOperation(page.MedicalOperation, MedicalOperationTypeEnum.Laser, w.Doctor, null);
            var view = JsonSerializer.SerializeToElement(await s.View(id, 1, Doc));
            Assert.Equal("300", view.GetProperty("Followup")[0].GetProperty("Pulses").GetString());

            page.Followup[0].Pulses = "350";
            // Laser rows are identified by MP_LaserId, and MP_Laser is also the child type that
            // AssertDeleted checks.
            page.Followup_Deleted = [page.Followup[1].MP_LaserId.Value];
            page.Followup = [page.Followup[0], new() { Area = "Back" }];
            var edited = await s.Edit(page, 1, Doc);
            Assert.Equal(new[] { "Legs", "Back" }, edited.Followup.Select(f => f.Area));
            Assert.Equal("350", edited.Followup[0].Pulses);

            Assert.True(await s.Delete(id, 1, Doc));
            AssertDeleted<MP_Laser>(t, id);
        }

        [Fact]
        public async Task CosmeticProcedureTypesAreNumberedPerClinic()
        {
            using var t = new TestDb();
            var s = new MP_CosmeticProcedureTypeService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor);

            var botox = await s.Insert(new MP_CosmeticProcedureTypeViewModel { Name = "Botox" }, 1, Doc);
            var filler = await s.Insert(new MP_CosmeticProcedureTypeViewModel { Name = "Filler" }, 1, Doc);
            var other = await s.Insert(new MP_CosmeticProcedureTypeViewModel { Name = "Peeling" }, 2, "doc-2");
            // Type codes count up per clinic: 1 and 2 in clinic 1, then 1 again in clinic 2.
            Assert.Equal(new int?[] { 1, 2, 1 }, new[] { botox.Code, filler.Code, other.Code });
            // Clinic 1 cannot read clinic 2's type by its id.
            Assert.Null(await s.GetById(other.MP_CosmeticProcedureTypeId.Value, 1, Doc));

            botox.Name = "Botulinum";
            Assert.Equal("Botulinum", (await s.Edit(botox, 1, Doc)).Name);
            Assert.True(await s.Delete(filler.MP_CosmeticProcedureTypeId.Value, 1, Doc));
            // After the rename and the delete, only the renamed type is left in clinic 1.
            Assert.Equal(new[] { "Botulinum" }, (await s.GetAll(1, Doc)).Select(v => v.Name));
        }

        [Fact]
        public async Task PrescriptionWithItemsIsInsertedListedEditedAndDeleted()
        {
            using var t = new TestDb();
            var w = Arrange(t);
            // The medicines are seeded with no clinic, while the dose belongs to clinic 1 and is
            // seeded directly with code 1.
            var para = t.Add(new Medicine { Title = "Paracetamol", TradeName = "Panadol" });
            var ibu = t.Add(new Medicine { Title = "Ibuprofen" });
            var vitamin = t.Add(new Medicine { Title = "Vitamin D" });
            var dose = t.Add(new MedicineDose { ClinicId = 1, Code = 1, Name = "Twice a day" });
            var s = new PrescriptionService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor);

            // The prescription belongs to the Arrange visit, and only the first item has a dose.
            var p = await s.Insert(new PrescriptionViewModel { MedicalOperationId = w.Visit, Notes = "after meals", PrescriptionItem = [new() { MedicineId = para.MedicineId, MedicineDoseId = dose.MedicineDoseId }, new() { MedicineId = ibu.MedicineId }] }, 1, Doc);
            // The visit and patient have one prescription, and its items come with the medicine's
            // title and trade name and the dose name filled in.
            var item = Assert.Single(await s.GetPatientPrescriptions(w.Visit, w.Patient, 1, Doc)).PrescriptionItem.First(i => i.MedicineId == para.MedicineId);
            Assert.Equal(("Paracetamol", "Panadol", "Twice a day"), (item.MedicineTitle, item.MedicineTradeName, item.MedicineDoseName));
            // The same visit and patient give an empty list when asked from clinic 2.
            Assert.Empty(await s.GetPatientPrescriptions(w.Visit, w.Patient, 2, Doc));

            item.Notes = "after lunch";
            // Edit replaces the item list with no deleted-id list: the first item is kept with new
            // notes, the second is dropped by being left out, and a third medicine is added.
            p.PrescriptionItem = [item, new() { MedicineId = vitamin.MedicineId }];
            var edited = await s.Edit(p, 1, Doc);
            Assert.Equal(new[] { para.MedicineId, vitamin.MedicineId }, edited.PrescriptionItem.Select(i => i.MedicineId).Order());
            using (var db = t.NewContext())
            {
                Assert.Equal("after lunch", db.PrescriptionItems.Single(i => i.MedicineId == para.MedicineId).Notes);
                // Two rows remain in the database, so the item that was left out was removed.
                Assert.Equal(2, db.PrescriptionItems.Count());
            }

            Assert.False(await s.Delete(p.PrescriptionId.Value, 2, Doc));
            Assert.True(await s.Delete(p.PrescriptionId.Value, 1, Doc));
            Assert.Empty(t.NewContext().PrescriptionItems);
            // GetAll on the prescription service is expected to throw, and Assert.ThrowsAsync
            // needs exactly System.Exception, not a subclass.
            await Assert.ThrowsAsync<Exception>(() => s.GetAll(1, Doc));
        }

        [Fact]
        public async Task InfertilityLookupsAreSeededAndKeepNamesUnique()
        {
            using var t = new TestDb();
            // Clinic 1 starts with seeded defaults in each lookup: six techniques, two operations
            // and two transfer types.
            await CheckLookup(new MP_FollowUpInfertilityTechniqueService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor), 6,
                (id, name) => new MP_FollowUpInfertilityTechniqueViewModel { MP_FollowUpInfertilityTechniqueId = id, Name = name }, v => v.MP_FollowUpInfertilityTechniqueId, v => v.Name);
            await CheckLookup(new MP_FollowUpInfertilityOperationService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor), 2,
                (id, name) => new MP_FollowUpInfertilityOperationViewModel { MP_FollowUpInfertilityOperationId = id, Name = name }, v => v.MP_FollowUpInfertilityOperationId, v => v.Name);
            await CheckLookup(new MP_FollowUpInfertilityTransferTypeService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor), 2,
                (id, name) => new MP_FollowUpInfertilityTransferTypeViewModel { MP_FollowUpInfertilityTransferTypeId = id, Name = name }, v => v.MP_FollowUpInfertilityTransferTypeId, v => v.Name);
        }

        /// <summary>
        /// The lookups are checked generically: the view model only has to give Code, and make, id
        /// and name reach each lookup's own id and name properties.
        /// </summary>
        static async Task CheckLookup<TE, TV>(IBaseBusinessService<TE, TV> s, int defaults, Func<int?, string, TV> make, Func<TV, int?> id, Func<TV, string> name)
            where TV : ICodeInterface
        {
            var all = await s.GetAll(1, Doc);
            // The seeded codes run from 1 to the number of defaults.
            Assert.Equal(Enumerable.Range(1, defaults), all.Select(v => v.Code.Value).Order());

            var added = await s.Insert(make(null, "  New one "), 1, Doc);
            // Names are trimmed and a new row takes the next code, so with six defaults '  New one
            // ' is stored as 'New one' with code 7.
            Assert.Equal(("New one", defaults + 1), (name(added), added.Code));
            // A blank name is rejected, and so is a name that is already in use.
            Assert.Null(await s.Insert(make(null, "   "), 1, Doc));
            Assert.Null(await s.Insert(make(null, "New one"), 1, Doc));

            var first = all.Single(v => v.Code == 1);
            // Renaming the first row to a name that is taken returns null; a rename with spaces is
            // trimmed and keeps code 1.
            Assert.Null(await s.Edit(make(id(first), "New one"), 1, Doc));
            var renamed = await s.Edit(make(id(first), " Renamed "), 1, Doc);
            Assert.Equal(("Renamed", 1), (name(renamed), renamed.Code));

            Assert.True(await s.Delete(id(added).Value, 1, Doc));
            // Deleting the added row brings the count back to the defaults.
            Assert.Equal(defaults, (await s.GetAll(1, Doc)).Count);
        }
    }
}
