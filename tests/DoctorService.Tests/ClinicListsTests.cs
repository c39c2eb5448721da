/*
 * Checks that list services keep each clinic's rows apart. Devices and drug companies list only
 * the rows of the clinic asked for. Medicine doses are numbered per clinic, and they can be read,
 * edited and deleted only within their own clinic. Each test builds its own TestDb and passes its
 * context, mapper, loggers and accessor to the services.
 */
using DoctorService.DeviceSection;
using DoctorService.DrugSection;
using DoctorService.MedicineSection;
using DoctorModel.MedicineSection;
using HealthyPlusModel.DeviceSection;
using HealthyPlusModel.DrugSection;
using Xunit;

namespace DoctorService.Tests
{
    public class ClinicListsTests
    {
        [Fact]
        public async Task DevicesAndDrugCompaniesListOnlyTheClinicsRows()
        {
            using var t = new TestDb();
            t.Add(new Device { ClinicId = 1, Name = "Laser A" });
            t.Add(new Device { ClinicId = 1, Name = "Laser B" });
            t.Add(new Device { ClinicId = 2, Name = "Other clinic's" });
            t.Add(new DrugCompany { ClinicId = 1, Name = "Pharma" });
            t.Add(new DrugCompany { ClinicId = 2, Name = "Other clinic's" });

            // GetAll for clinic 1 has to leave out the rows seeded for clinic 2, even where the
            // names match.
            var devices = await new DeviceService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor).GetAll(1);
            var companies = await new DrugCompanyService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor).GetAll(1);

            Assert.Equal(new[] { "Laser A", "Laser B" }, devices.Select(s => s.Name).OrderBy(s => s));
            Assert.Equal("Pharma", Assert.Single(companies).Name);
        }

        [Fact]
        public async Task MedicineDosesAreNumberedReadEditedAndDeletedPerClinic()
        {
            using var t = new TestDb();
            var service = new MedicineDoseService(t.Db, t.ExternalLog, t.Mapper, t.ErrorLogger, t.Accessor);

            // The Code sent on insert is not kept: codes count up from 1 within each clinic, so
            // clinic 1 gets 1 and 2 while clinic 2 starts again at 1, which the next assertion
            // checks.
            var first = await service.Insert(new MedicineDoseViewModel { Name = "Once a day", Code = 40 }, 1, "user-1");
            var second = await service.Insert(new MedicineDoseViewModel { Name = "Twice a day" }, 1, "user-1");
            var otherClinic = await service.Insert(new MedicineDoseViewModel { Name = "At night" }, 2, "user-2");
            Assert.Equal(new int?[] { 1, 2, 1 }, new[] { first.Code, second.Code, otherClinic.Code });
            Assert.True(first.MedicineDoseId > 0);

            Assert.Equal("Once a day", (await service.GetById(first.MedicineDoseId.Value, 1, "user-1")).Name);
            Assert.Null(await service.GetById(otherClinic.MedicineDoseId.Value, 1, "user-1"));

            // The edit sends Code 9, but the stored code 1 is kept while the new name is saved,
            // and a fresh context confirms the name reached the database.
            var edited = await service.Edit(new MedicineDoseViewModel { MedicineDoseId = first.MedicineDoseId, Code = 9, Name = "Every morning" }, 1, "user-1");
            Assert.Equal("Every morning", edited.Name);
            Assert.Equal(1, edited.Code);
            Assert.Equal("Every morning", t.NewContext().MedicineDoses.Single(s => s.MedicineDoseId == first.MedicineDoseId).Name);
            // An edit with no Code returns null, and so does an edit aimed at another clinic's
            // row, even one that carries a code.
            Assert.Null(await service.Edit(new MedicineDoseViewModel { MedicineDoseId = second.MedicineDoseId, Name = "No code" }, 1, "user-1"));
            Assert.Null(await service.Edit(new MedicineDoseViewModel { MedicineDoseId = otherClinic.MedicineDoseId, Code = 1, Name = "Not mine" }, 1, "user-1"));

            // Deleting another clinic's dose returns false and leaves it in place, which is why
            // clinic 2 still lists exactly one dose at the end.
            Assert.False(await service.Delete(otherClinic.MedicineDoseId.Value, 1, "user-1"));
            Assert.True(await service.Delete(second.MedicineDoseId.Value, 1, "user-1"));
            Assert.Equal(new[] { "Every morning" }, (await service.GetAll(1, "user-1")).Select(s => s.Name));
            Assert.Single(await service.GetAll(2, "user-2"));
        }
    }
}
