/*
 * Exercises the doctor-side search services against the database built by TestDb. Each test seeds
 * clinics, doctors, patients and clinical rows through small local builders, then builds a service
 * from the shared TestDb parts and compares its answers after JSON serialization. Ids and Page
 * flatten an answer to a comma list of ids, optionally prefixed by the total, so one string
 * assertion checks membership, order and count together. The recurring expectations are these:
 * rows of another clinic stay out, an unknown signed-in user id yields null, date ranges cover
 * whole days, and totals are counted before Skip and Take cut the page.
 */
using System.Text.Json;
using DoctorModel.OperationRecordSection;
using DoctorModel.PatientSection;
using DoctorService.BookingSection;
using DoctorService.MedicalOperationSection;
using DoctorService.MedicineSection;
using DoctorService.OperationRecordSection;
using DoctorService.OperationSection;
using DoctorService.PatientSection;
using DoctorService.StockTransactionSection;
using HealthyPlusCommonHelper;
using HealthyPlusCommonHelper.BookingSection;
using HealthyPlusCommonHelper.MedicalOperationSection;
using HealthyPlusCommonHelper.OperationSection;
using HealthyPlusCommonHelper.PatientSection;
using HealthyPlusCommonHelper.StockConsumptionSection;
using HealthyPlusCore.Models.SystemSection;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.BookingSection;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.OperationSection;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusCore.Models.StockTransactionSection;
using HealthyPlusModel.BookingSection;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.MedicineSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.Lookup;
using HealthyPlusModel.StockTransactionSection;
using Xunit;

namespace DoctorService.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// Every date falls in one fixed month, so the tests only vary the day and hour; D(3, 18)
        /// is day 3 at 18:00.
        /// </summary>
        private static DateTime D(int day, int hour = 0) => new(2024, 5, day, hour, 0, 0);

        // A doctor with its sign-in account userId.
        private static Doctor Doctor(TestDb t, int clinicId, string userId, bool admin = false, bool showNumber = false, bool showPatients = false)
        {
            // IsDoctorAdmin and ShowClinicPatients live on the doctor, while the show-number
            // switch lives on its user row.
            var doctor = t.Add(new Doctor { ClinicId = clinicId, Name = "Dr " + userId, IsDoctorAdmin = admin, ShowClinicPatients = showPatients });
            t.Add(new DoctorUser { Id = userId, ClinicId = clinicId, DoctorId = doctor.DoctorId, EnableDoctorToShowPatientNumber = showNumber });
            // UserId can only be set once the user row exists, so it is assigned afterwards and
            // saved by the explicit SaveChanges.
            doctor.UserId = userId;
            t.Db.SaveChanges();
            return doctor;
        }

        private static Patient Patient(TestDb t, int clinicId, int code, string fullName, string mobile = null)
        {
            // The name needs at least two space-separated words, because names[1] becomes
            // FourthName.
            var names = fullName.Split(' ');
            // SearchName is filled by the same helper the services use, so name searches match the
            // way stored rows are normalized.
            return t.Add(new Patient { ClinicId = clinicId, Code = code, FirstName = names[0], FourthName = names[1], FullName = fullName, SearchName = BaseCommonHelper.SearchName(fullName), Mobile = mobile });
        }

        // Doctor users "doc" and "colleague" of clinic 1, its patients Sara (mobile 0791) and Omar, and a patient of clinic 2.
        private static (Doctor Doc, Doctor Colleague, Patient Sara, Patient Omar, Patient Other) Clinic(TestDb t)
        {
            // Patient codes repeat across clinics: the clinic 2 patient also has code 1.
            return (Doctor(t, 1, "doc"), Doctor(t, 1, "colleague"), Patient(t, 1, 1, "Sara Haddad", "0791"), Patient(t, 1, 2, "Omar Saad"), Patient(t, 2, 1, "Sami Other"));
        }

        /// <summary>
        /// Results are often anonymous objects, so they are inspected through their serialized
        /// property names; a key passed to Ids must match that name exactly.
        /// </summary>
        private static JsonElement Json(object value) => JsonSerializer.SerializeToElement(value);

        /// <summary>
        /// The ids keep the answer's order, so an assertion on this string checks ordering as well
        /// as membership.
        /// </summary>
        private static string Ids(object data, string key) => string.Join(",", Json(data).EnumerateArray().Select(s => s.GetProperty(key).GetInt32()));

        // "Total:ids of the page".
        private static string Page(object page, string key) => ((SearchResponseViewModel)page).Total + ":" + Ids(((SearchResponseViewModel)page).Data, key);

        [Fact]
        public async Task PatientLookupsStayInTheClinicAndFollowTheDoctorsRights()
        {
            using var t = new TestDb();
            // The "shows" doctor has both the user's show-number flag and ShowClinicPatients on;
            // "hides" is a doctor admin with both off.
            var doctor = Doctor(t, 1, "shows", showNumber: true, showPatients: true).DoctorId;
            Doctor(t, 1, "hides", admin: true);
            var colleague = Doctor(t, 1, "colleague").DoctorId;
            // Clinic 1 turns on the clinic-wide show-number switch, which GetById consults before
            // reading the user.
            t.Config(1, ClinicConfigTypeEnum.DoctorConfig, "{\"showPatientNumber\":true}");
            var saraRow = Patient(t, 1, 1, "Sara Haddad", "0791");
            // A country is attached so the term search can be checked to carry the Country
            // navigation in its rows.
            saraRow.Country = new Country { NameEn = "Egypt" };
            t.Db.SaveChanges();
            var sara = saraRow.PatientId;
            var salim = Patient(t, 1, 2, "Salim Nasser").PatientId;
            var omar = Patient(t, 1, 3, "Omar Saad").PatientId;
            var other = Patient(t, 2, 1, "Sami Other", "0794").PatientId;
            var service = new PatientService(t.Db, new PatientCommonHelper(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor), t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor);

            // Included ids first (another clinic's dropped), then the matches by first name, each once, with their places.
            var found = await service.SearchByTerm(" SA ", $"{sara},{other}", 1, "shows");
            // The sara row also matches the term but is listed once, at the front; the omar row
            // matches through its last name and comes before salim by first name.
            Assert.Equal($"{sara},{omar},{salim}", Ids(found, "PatientId"));
            Assert.Equal("Egypt", Json(found)[0].GetProperty("Country").GetProperty("NameEn").GetString());
            // One non-numeric entry in the include list makes the whole answer null rather than
            // being skipped.
            Assert.Null(await service.SearchByTerm("sa", "1,x", 1, "shows"));

            string Mobile(object patient) => Json(patient).GetProperty("Mobile").GetString();
            Assert.Equal("0791", Mobile(await service.GetById(sara, 1, "shows")));
            // Being a doctor admin does not reveal the mobile; only the user's show-number flag
            // does.
            Assert.Null(Mobile(await service.GetById(sara, 1, "hides")));
            Assert.Null(await service.GetById(other, 1, "shows"));
            // With the clinic's switch on an unknown doctor user fails; with it off the user is never read.
            Assert.Null(await service.GetById(sara, 1, "nobody"));
            // The clinic 2 patient has a mobile stored, yet it comes back null, because clinic 2
            // has no config row turning the switch on.
            Assert.Null(Mobile(await service.GetById(other, 2, "nobody")));

            // Search needs ShowClinicPatients; the page is cut after counting.
            Assert.Equal($"3:{omar}", Page(await service.Search(new PatientSearchModel { Name = " SA", Take = 1 }, 1, "shows"), "PatientId"));
            // The clinic 2 patient's mobile also starts with "079", but only clinic 1 rows are
            // searched.
            Assert.Equal($"1:{sara}", Page(await service.Search(new PatientSearchModel { Mobile = "079", Take = 5 }, 1, "shows"), "PatientId"));
            Assert.Null(await service.Search(new PatientSearchModel { Take = 5 }, 1, "hides"));
            Assert.Null(await service.Search(new PatientSearchModel { Take = 5 }, 1, "nobody"));

            // Records in whole days: the doctor's own, or every doctor's in the clinic for the doctor admin.
            var branch = t.Add(new ClinicBranch { ClinicId = 1, Name = "Main" }).ClinicBranchId;
            var peel = t.Add(new Operation { ClinicId = 1, Name = "Peeling" }).OperationId;
            // Each record needs a branch and an operation, so all of them share one of each.
            void Record(int clinicId, int patientId, int doctorId, DateTime date) => t.Add(new OperationRecord { ClinicId = clinicId, PatientId = patientId, DoctorId = doctorId, OperationDate = date, ClinicBranchId = branch, OperationId = peel });
            Record(1, sara, doctor, D(1, 9));
            Record(1, omar, doctor, D(3, 18));
            Record(1, salim, doctor, D(4));
            Record(1, salim, colleague, D(2));
            Record(2, other, doctor, D(2));
            // The range runs from day 1 at 14:00 to day 3, but whole days are used: the 09:00
            // record on day 1 and the 18:00 record on day 3 are both inside, while day 4 is not.
            PatientOperationRecordSearchModel Model(string name = null) => new() { DateFrom = D(1, 14), DateTo = D(3), PatientName = name, Take = 10 };
            Assert.Equal($"2:{omar},{sara}", Page(await service.PatientsHaveOperationRecords(Model(), 1, "shows"), "PatientId"));
            // Surrounding and repeated spaces and letter case in the patient name are ignored.
            Assert.Equal($"1:{omar}", Page(await service.PatientsHaveOperationRecords(Model("  OMAR   saad "), 1, "shows"), "PatientId"));
            // The admin also gets the salim row, which comes only from the colleague's record on
            // day 2.
            Assert.Equal($"3:{omar},{salim},{sara}", Page(await service.PatientsHaveOperationRecords(Model(), 1, "hides"), "PatientId"));
            // Pages follow the first name.
            var lastPage = Model();
            (lastPage.Skip, lastPage.Take) = (2, 1);
            Assert.Equal($"3:{sara}", Page(await service.PatientsHaveOperationRecords(lastPage, 1, "hides"), "PatientId"));
            Assert.Null(await service.PatientsHaveOperationRecords(Model(), 1, "nobody"));

            t.Add(new MedicalOperation { ClinicId = 1, PatientId = sara, DoctorId = doctor, OperationDate = D(1) });
            t.Add(new MedicalOperation { ClinicId = 1, PatientId = sara, DoctorId = doctor, OperationDate = D(5) });
            t.Add(new MedicalOperation { ClinicId = 1, PatientId = omar, DoctorId = doctor, OperationDate = D(9) });
            // The sara row has two medical operations, the latest on day 5, and a single operation
            // record at day 1 09:00; the JSON order of properties is fixed by the summary type.
            Assert.Equal("{\"PatientId\":1,\"Code\":1,\"FullName\":\"Sara Haddad\",\"MedicalOperationCount\":2,\"LastMedicalOperationDate\":\"2024-05-05T00:00:00\",\"OperationRecordCount\":1,\"LastOperationRecordDate\":\"2024-05-01T09:00:00\"}",
                Json(await service.PatientSummary(sara, 1, "shows")).GetRawText());
            Assert.Null(await service.PatientSummary(other, 1, "shows"));
        }

        [Fact]
        public async Task BookingsAreTheSignedInDoctorsInWholeDaysAndStatusesComeInOrder()
        {
            using var t = new TestDb();
            var c = Clinic(t);
            var booked = t.Add(new BookingStatus { Name = "Booked", Order = 1 }).BookingStatusId;
            t.Add(new BookingStatus { Name = "Done", Order = 3 });
            t.Add(new BookingStatus { Name = "Arrived", Order = 2 });
            // Every booking gets the "Booked" status so the status projection can be checked on
            // any row.
            int Book(int clinicId, Doctor d, Patient p, DateTime date) => t.Add(new Booking { ClinicId = clinicId, DoctorId = d.DoctorId, PatientId = p.PatientId, Date = date, BookingStatusId = booked }).BookingId;
            var first = Book(1, c.Doc, c.Sara, D(1, 9));
            var last = Book(1, c.Doc, c.Omar, D(3, 22));
            Book(1, c.Doc, c.Sara, D(4));
            Book(1, c.Colleague, c.Sara, D(2));
            Book(2, c.Doc, c.Other, D(2));
            var service = new BookingService(t.Db, t.ExternalLog, t.Mapper, new BookingCommonHelper(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor), t.ErrorLogger, t.Accessor);
            // DoctorId names the colleague, but the answer holds only bookings of the signed-in
            // "doc"; that filter has no effect here.
            BookingSearchModel Model() => new() { DateFrom = D(1, 12), DateTo = D(3), DoctorId = c.Colleague.DoctorId, Take = 10 };

            var found = await service.Search(Model(), 1, "doc");
            // Day 1 09:00 and day 3 22:00 both fall within the whole-day range, newest first; the
            // colleague's booking, the day 4 booking and clinic 2's are left out.
            Assert.Equal($"2:{last},{first}", Page(found, "BookingId"));
            var row = Json(found.Data)[1];
            // Mobile is null although the sara row holds one, since neither the user's show-number
            // flag nor a clinic config is on in this test; ToString of a JSON string gives it
            // without quotes.
            Assert.Equal("{\"PatientId\":1,\"Code\":1,\"FullName\":\"Sara Haddad\",\"Mobile\":null} Booked", row.GetProperty("Patient").GetRawText() + " " + row.GetProperty("BookingStatus").GetProperty("Name"));
            Assert.Null(await service.Search(Model(), 1, "nobody"));

            var statuses = await new BookingStatusService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor).GetAll(1);
            // Statuses were added out of order (1, 3, 2), so this checks sorting by Order rather
            // than by insertion.
            Assert.Equal(new[] { "Booked", "Arrived", "Done" }, statuses.Select(s => s.Name));
        }

        [Fact]
        public async Task OperationsAndCategoriesListSearchAndPickByTerm()
        {
            using var t = new TestDb();
            var skin = t.Add(new OperationCategory { ClinicId = 1, Name = "Skin", CreatedDate = D(1) }).OperationCategoryId;
            t.Add(new OperationCategory { ClinicId = 1, Name = "Hair", CreatedDate = D(2) });
            t.Add(new OperationCategory { ClinicId = 2, Name = "Other clinic's", CreatedDate = D(3) });
            int Operation(int clinicId, int code, string name, bool active, int day, int? category = null) => t.Add(new Operation { ClinicId = clinicId, Code = code, Name = name, IsActive = active, CreatedDate = D(day), OperationCategoryId = category }).OperationId;
            var face = Operation(1, 1, "Laser Face", true, 1, skin);
            var legs = Operation(1, 2, "Laser Legs", false, 2);
            Operation(1, 3, "Peeling", true, 3);
            Operation(2, 1, "Laser Other", true, 4);
            var service = new OperationService(t.Db, t.ExternalLog, t.Mapper, new OperationCommonHelper(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor), t.ErrorLogger, t.Accessor);

            // Lists are newest CreatedDate first and include the inactive operation; clinic 2's
            // row is excluded.
            Assert.Equal(new[] { "Peeling", "Laser Legs", "Laser Face" }, (await service.GetAll(1, "doc")).Select(s => s.Name));
            Assert.Equal(new[] { "Hair", "Skin" }, (await new OperationCategoryService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor).GetAll(1, "doc")).Select(s => s.Name));

            // Search matches names ignoring case and keeps inactive rows, so two clinic 1
            // operations match; Take 1 keeps the newer one, the inactive legs row.
            Assert.Equal($"2:{legs}", Page(await service.Search(new OperationSearchModel { Name = "laser", Take = 1 }, 1, "doc"), "OperationId"));
            Assert.Equal($"1:{face}", Page(await service.Search(new OperationSearchModel { Name = "LASER", IsActive = true, OperationCategoryId = skin, Code = 1, Take = 5 }, 1, "doc"), "OperationId"));

            // Active matches by name or code, plus the included ids even when inactive, each once.
            Assert.Equal($"{face}", Ids(await service.SearchByTerm("LASER", null, 1, "doc"), "operationId"));
            // "3" matches Peeling through its code, and both included ids come back even though
            // legs is inactive; the test sorts the names because it does not fix their order.
            var picked = Json(await service.SearchByTerm("3", $"{legs},{face}", 1, "doc")).EnumerateArray().Select(s => s.GetProperty("name").GetString());
            Assert.Equal(new[] { "Laser Face", "Laser Legs", "Peeling" }, picked.Order());
            Assert.Null(await service.SearchByTerm("laser", "x", 1, "doc"));
        }

        [Fact]
        public async Task OperationRecordsSearchFiltersPagesAndTotals()
        {
            using var t = new TestDb();
            var c = Clinic(t);
            var admin = Doctor(t, 1, "admin", admin: true);
            var branch = t.Add(new ClinicBranch { ClinicId = 1, Name = "Main" }).ClinicBranchId;
            var vip = t.Add(new PatientClassification { ClinicId = 1, Name = "VIP" }).PatientClassificationId;
            c.Sara.PatientClassificationId = vip;
            var skin = t.Add(new OperationCategory { ClinicId = 1, Name = "Skin" }).OperationCategoryId;
            var peel = t.Add(new Operation { ClinicId = 1, Name = "Peeling", OperationCategoryId = skin });
            // RelatedToTime marks an operation priced per day, which SearchTotal reports
            // separately.
            var stay = t.Add(new Operation { ClinicId = 1, Name = "Stay", RelatedToTime = true });
            // Two days ago at 20:00: the open per-day record counts 2 days.
            var day = DateTime.Today.AddDays(-2);
            OperationRecord Record(int clinicId, Doctor d, Patient p, Operation o, DateTime date, int code, double cost) => t.Add(new OperationRecord
            {
                ClinicId = clinicId, ClinicBranchId = branch, DoctorId = d.DoctorId, PatientId = p.PatientId, OperationId = o.OperationId, OperationDate = date, Code = code, Cost = cost, Count = 1
            });
            // At 08:00 the day before the range start, this record is still inside because the
            // range covers whole days.
            var r1 = Record(1, c.Doc, c.Sara, peel, day.AddDays(-1).AddHours(8), 1, 100);
            (r1.Count, r1.Discount, r1.DoctorCost, r1.Notes, r1.IsDoctorCase) = (2, 10, 30, "first visit", true);
            r1.OperationRecordConsumable = [new() { Price = 5 }, new() { Price = 7 }];
            r1.OperationRecordReceipt = [new() { Paid = 50 }];
            var r2 = Record(1, c.Doc, c.Omar, stay, day.AddHours(20), 2, 40);
            (r2.DoctorCost, r2.OperationRecordReceipt) = (10, [new() { Paid = 40 }]);
            // Midnight of the day after the range end, so range searches miss it but unranged
            // filters find it.
            var r3 = Record(1, c.Doc, c.Sara, peel, day.AddDays(1), 3, 20).OperationRecordId;
            // Recorded by the admin doctor, so only the admin's unfiltered search sees it, not the
            // omar filter for "doc".
            var r4 = Record(1, admin, c.Omar, peel, day.AddHours(12), 4, 20).OperationRecordId;
            Record(2, c.Doc, c.Other, peel, day, 1, 20);
            var (id1, id2) = (r1.OperationRecordId, r2.OperationRecordId);
            var service = new OperationRecordService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor);
            OperationRecordSearchModel Range() => new() { OperationDateFrom = day.AddDays(-1).AddHours(12), OperationDateTo = day, Skip = 1, Take = 1 };

            // Within the range "doc" has r1 and r2, newest first; Skip 1 with Take 1 leaves r1
            // while the total stays 2.
            Assert.Equal($"2:{id1}", Page(await service.Search(Range(), 1, "doc"), "OperationRecordId"));
            // The admin sees every clinic 1 doctor's records, newest first: day+1, day 20:00, day
            // 12:00, day-1 08:00.
            Assert.Equal($"4:{r3},{id2},{r4},{id1}", Page(await service.Search(new() { Take = 10 }, 1, "admin"), "OperationRecordId"));
            var filters = new (OperationRecordSearchModel Model, string Expected)[]
            {
                (new() { PatientId = c.Omar.PatientId }, $"{id2}"),
                (new() { OperationList = [stay.OperationId] }, $"{id2}"),
                (new() { OperationCategoryList = [skin] }, $"{r3},{id1}"),
                (new() { Notes = "visit" }, $"{id1}"),
                (new() { IsDoctorCase = true }, $"{id1}"),
                (new() { Code = 3 }, $"{r3}"),
                (new() { PatientClassificationId = vip }, $"{r3},{id1}"),
            };
            foreach (var (model, expected) in filters)
            {
                // The filter models set only their filter, so each gets a page large enough for
                // every match.
                model.Take = 10;
                Assert.Equal(expected, Ids((await service.Search(model, 1, "doc")).Data, "OperationRecordId"));
            }

            // Totals cover both rows in range, not just the one-row page: consumables 5+7, doctor
            // cost 30+10, paid 50+40, per-day 40 over 2 days, and TotalCost fits 100×2−10 plus 40.
            Assert.Equal("{\"TotalCost\":230,\"PerDayTotalCost\":80,\"ConsumableTotal\":12,\"DoctorCost\":40,\"ProfitTotal\":140,\"PaidTotal\":90}",
                Json(await service.SearchTotal(Range(), 1, "doc")).GetRawText());
            Assert.Null(await service.Search(Range(), 1, "nobody"));
            Assert.Null(await service.SearchTotal(Range(), 1, "nobody"));
        }

        [Fact]
        public async Task MedicinesTypesAndStockConsumptionSearch()
        {
            using var t = new TestDb();
            // Medicines carry no ClinicId, so the search ignores the clinic argument's filtering
            // here.
            var panadol = t.Add(new Medicine { Title = "Paracetamol 500", TradeName = "Panadol", ScientificName = "Paracetamol" }).MedicineId;
            var adol = t.Add(new Medicine { Title = "Adol", TradeName = "Adol", ScientificName = "Paracetamol" }).MedicineId;
            var brufen = t.Add(new Medicine { Title = "Brufen", TradeName = "Brufen", ScientificName = "Ibuprofen" }).MedicineId;
            var medicines = new MedicineService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor);
            // The included ids come first, but not in the order the list names them; the adol row
            // then follows through its scientific name, and panadol is listed once.
            Assert.Equal($"{panadol},{brufen},{adol}", Ids(await medicines.SearchByTerm("PARA", $"{brufen},{panadol}", 1, "doc"), "MedicineId"));
            // Ids separated by semicolons are not accepted, so the answer is null.
            Assert.Null(await medicines.SearchByTerm("para", "1;2", 1, "doc"));

            var types = await new MedicalOperationTypeService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor).GetAll();
            // One type row per enum value is expected; ids are sorted and compared as int? because
            // MedicalOperationTypeId is nullable.
            Assert.Equal(Enum.GetValues<MedicalOperationTypeEnum>().Select(s => (int?)s), types.Select(s => s.MedicalOperationTypeId).Order());

            var c = Clinic(t);
            var gauze = t.Add(new Drug { ClinicId = 1, Name = "Gauze" }).DrugId;
            var gel = t.Add(new Drug { ClinicId = 1, Name = "Gel" }).DrugId;
            int Use(int clinicId, Doctor d, int drugId, int day, int hour = 0) => t.Add(new StockConsumption { ClinicId = clinicId, DoctorId = d.DoctorId, DrugId = drugId, Date = D(day, hour), Count = 1 }).StockConsumptionId;
            var first = Use(1, c.Doc, gauze, 1);
            var second = Use(1, c.Doc, gel, 3, 15);
            Use(1, c.Doc, gauze, 6);
            Use(1, c.Colleague, gauze, 2);
            Use(2, c.Doc, gauze, 2);
            var stock = new StockConsumptionService(t.Db, t.ExternalLog, t.Mapper, new StockConsumptionCommonHelper(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor), t.ErrorLogger, t.Accessor);
            // DoctorList names the colleague, yet only the signed-in doctor's rows come back.
            StockConsumptionSearchModel Model(int? drugId = null) => new() { DateFrom = D(1), DateTo = D(3), DoctorList = [c.Colleague.DoctorId], DrugId = drugId, Take = 10 };

            // Day 3 15:00 is inside the whole-day range, newest first; day 6, the colleague's row
            // and clinic 2's are out.
            Assert.Equal($"2:{second},{first}", Page(await stock.Search(Model(), 1, "doc"), "StockConsumptionId"));
            Assert.Equal($"1:{first}", Page(await stock.Search(Model(gauze), 1, "doc"), "StockConsumptionId"));
            Assert.Null(await stock.Search(Model(), 1, "nobody"));
        }

        [Fact]
        public async Task MedicalOperationsSearchSuggestNotesAndCheckPrevious()
        {
            using var t = new TestDb();
            var c = Clinic(t);
            var (laser, procedure) = ((int)MedicalOperationTypeEnum.Laser, (int)MedicalOperationTypeEnum.Procedure);
            int Add(int clinicId, Patient p, Doctor d, int type, int day, string notes, int hour = 0) => t.Add(new MedicalOperation
            {
                ClinicId = clinicId, PatientId = p.PatientId, DoctorId = d.DoctorId, MedicalOperationTypeId = type, OperationDate = D(day, hour), Notes = notes
            }).MedicalOperationId;
            var m1 = Add(1, c.Sara, c.Doc, laser, 1, "Acne scars");
            var m2 = Add(1, c.Sara, c.Colleague, laser, 3, "acne", 18);
            Add(1, c.Omar, c.Doc, laser, 2, "acne");
            Add(1, c.Sara, c.Doc, procedure, 2, "Acne peel");
            Add(1, c.Sara, c.Doc, laser, 9, "Mole");
            Add(2, c.Other, c.Doc, laser, 2, "Acne other");
            var service = new MedicalOperationService(t.Db, t.ExternalLog, t.Mapper, new MedicalOperationCommonHelper(t.Db, t.ExternalLog, t.ErrorLogger, t.Accessor), new ClinicalNoteAiParser(), t.ErrorLogger, t.Accessor);

            // Unlike bookings, the colleague's operation on the patient is included; the procedure
            // and the day 9 laser are filtered out.
            var found = await service.Search(new MedicalOperationSearchModel { PatientId = c.Sara.PatientId, MedicalOperationTypeId = laser, DateFrom = D(1), DateTo = D(3), Take = 10 }, 1, "doc");
            Assert.Equal($"2:{m2},{m1}", Page(found, "MedicalOperationId"));

            // Distinct laser notes containing the term in any letter case, in ordinal order, paged after counting.
            var notes = await service.SuggestByTerm(new SuggestSearchModel { Term = "ACNE", MedicalOperationTypeId = laser, Skip = 1, Take = 5 }, 1, "doc");
            // Distinct laser notes containing "acne" in clinic 1 are "Acne scars" and "acne"
            // (twice); ordinal order puts the upper-case one first, so Skip 1 leaves ["acne"] with
            // total 2.
            Assert.Equal("2:[\"acne\"]", notes.Total + ":" + Json(notes.Data).GetRawText());

            Assert.Equal(c.Sara.PatientId, Json(await service.CheckPreviousMedicalOperation(procedure, c.Sara.PatientId, 1, "doc")).GetProperty("PatientId").GetInt32());
            // The omar row has only a laser operation, so no previous procedure is found.
            Assert.Null(await service.CheckPreviousMedicalOperation(procedure, c.Omar.PatientId, 1, "doc"));
            // That patient's laser operation is in clinic 2, so the clinic 1 check finds nothing.
            Assert.Null(await service.CheckPreviousMedicalOperation(laser, c.Other.PatientId, 1, "doc"));
        }
    }
}
