/*
 * Serves a doctor's view of the patients of one clinic: a basic summary, lookup by search term or
 * by id, paged lists of patients who have operation records, and a full search that depends on a
 * per-doctor setting. The summary and full search are handed to the injected patientCommonHelper.
 * The other methods query the db context inherited from BaseService, and each of them filters by
 * clinicId. Before querying, three methods ask CheckEnableDoctorToShowPatientNumber whether this
 * doctor may see phone numbers, and they blank Mobile and Mobile2 when it says no. Every public
 * method catches any exception, logs it with some of its inputs, and returns null.
 */
using AutoMapper;
using Chronicle.Services;
using DoctorModel;
using DoctorModel.PatientSection;
using HealthyPlusCommonHelper;
using HealthyPlusCommonHelper.PatientSection;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.PatientSection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using PatientClassification = HealthyPlusModel.PatientSection.Lookup.PatientClassification;
using Surname = HealthyPlusModel.PatientSection.Lookup.Surname;

namespace DoctorService.PatientSection
{
    public class PatientService : BaseService, IPatientService
    {
        /// <summary>
        /// Set once in the constructor and used by PatientSummary and Search.
        /// </summary>
        IPatientCommonHelper patientCommonHelper;

        public PatientService(HealthyPlusContext db, IPatientCommonHelper patientCommonHelper, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {
            this.patientCommonHelper = patientCommonHelper;
        }

        /// <summary>
        /// Wraps the patient id in a Basic-type summary request and returns whatever the helper
        /// builds for that clinic.
        /// </summary>
        public async Task<object> PatientSummary(int patientId, int clinicId, string clinicUserId)
        {
            try
            {
                PatientSummarySearchModel model = new()
                {
                    PatientId = patientId,
                    Type = PatientSummaryTypeEnum.Basic
                };

                return await patientCommonHelper.PatientSummary(model, clinicId);
            }
            catch (Exception ex)
            {
                // Only the patient id is logged as context, and the caller gets null.
                await LogError(ex, new { patientId });
                return null;
            }
        }

        /// <summary>
        /// Works in two queries. The first collects the ids of patients who have operation records
        /// in the clinic and date range. The second applies the name, mobile and code filters to
        /// those patients, counts them and returns one page.
        /// </summary>
        public async Task<SearchResponseViewModel> PatientsHaveOperationRecords(PatientOperationRecordSearchModel model, int clinicId, string doctorUserId)
        {
            try
            {
                // Read once before the query so the projection below can use it as a plain flag.
                bool showMobile = await CheckEnableDoctorToShowPatientNumber(doctorUserId, clinicId);

                // The bounds move to the start and end of their days, so the inclusive >= and <=
                // checks below take in the whole first and last day; a range from one day to the
                // same day covers that whole day.
                model.DateFrom = HealthyPlusCore.Helpers.DateTimeHelper.ChangeTime(model.DateFrom,0,0,0,0);
                model.DateTo = HealthyPlusCore.Helpers.DateTimeHelper.ChangeTime(model.DateTo,23,59,59,0);
                // The name is normalized here; the matches below then test it against SearchName
                // and each name part.
                model.PatientName = BaseCommonHelper.SearchName(model.PatientName);
                // Doctor admins are given id 0, and the operation-record filter below then matches
                // every doctor's records in the clinic. Other doctors are filtered by their own id.
                // An unknown doctorUserId throws, which is logged, and the method returns null.
                int doctorId = (await db.DoctorUsers.Include(d => d.Doctor).FirstOrDefaultAsync(s => s.Id == doctorUserId) ?? throw new Exception("Wrong Doctor User Id")).Doctor.IsDoctorAdmin ? 0 : await GetDoctorId(doctorUserId);
                // Distinct is needed because one patient can have many operation records. A null
                // bound drops that side of the range. The ids are loaded into memory and then sent
                // into the next query through Contains.
                List<int> ids = await db.OperationRecords.Where(s => s.ClinicId == clinicId && (doctorId == 0 || s.DoctorId == doctorId)
                && (model.DateFrom == null || s.OperationDate >= model.DateFrom)
                && (model.DateTo == null || s.OperationDate <= model.DateTo)).Select(s => s.PatientId).Distinct().ToListAsync();

                // An empty name matches every patient. The second and third names are skipped when
                // empty. A mobile filter also drops patients with no mobile, and the code must
                // match exactly.
                var query = db.Patients.AsNoTracking().Where(s => s.ClinicId == clinicId && (string.IsNullOrEmpty(model.PatientName)
                || s.SearchName.Contains(model.PatientName) || s.FirstName.Contains(model.PatientName)
                || (!string.IsNullOrEmpty(s.SecondName) && s.SecondName.Contains(model.PatientName))
                || (!string.IsNullOrEmpty(s.ThirdName) && s.ThirdName.Contains(model.PatientName))
                || s.FourthName.Contains(model.PatientName))
                && (string.IsNullOrEmpty(model.Mobile) || (!string.IsNullOrEmpty(s.Mobile) && s.Mobile.Contains(model.Mobile)))
                && (model.Code == null || s.Code == model.Code) && ids.Contains(s.PatientId));

                var result = new SearchResponseViewModel();

                // Counted before paging, so the caller can work out the number of pages; with a
                // Total of 45, Skip 40 and Take 20, the page holds 5 rows.
                result.Total = await query.CountAsync();

                // Pages follow the name, then the id, so each patient falls on one page only.
                result.Data = await query.OrderBy(s => s.FirstName).ThenBy(s => s.PatientId).Select(s => new
                {
                    s.PatientId,
                    s.Code,
                    s.FirstName,
                    s.SecondName,
                    s.ThirdName,
                    s.FourthName,
                    s.FullName,
                    s.IdentityCardNumber,
                    s.Address,
                    Mobile = showMobile ? s.Mobile : null,
                    Mobile2 = showMobile ? s.Mobile2 : null,
                    s.Note,
                    s.Email,
                    s.BloodType,
                    Country = s.Country == null ? null : new { s.Country.NameAr, s.Country.NameEn },
                    Town = s.Town == null ? null : new { s.Town.NameAr, s.Town.NameEn },
                    State = s.State == null ? null : new { s.State.NameAr, s.State.NameEn },
                    Township = s.Township == null ? null : new { s.Township.NameAr, s.Township.NameEn },
                    HeardAboutUs = s.HeardAboutUs == null ? null : new { s.HeardAboutUs.NameAr, s.HeardAboutUs.NameEn },
                    s.GenderId,
                    s.Birthdate
                }).Skip(model.Skip).Take(model.Take).ToListAsync();

                return result;
            }
            catch (Exception ex)
            {
                // The model is logged after the edits above, so it shows the widened dates and the
                // normalized name.
                await LogError(ex, model);
                return null;
            }
        }

        /// <summary>
        /// Returns the patients listed in includeIds first, then up to 20 term matches. includeIds
        /// is a comma-separated list such as "5,9". An entry that int.Parse rejects, such as the
        /// empty one in "5,,9", throws, so the method returns null.
        /// </summary>
        public async Task<object> SearchByTerm(string term, string includeIds, int clinicId, string doctorUserId)
        {
            try
            {
                bool showMobile = await CheckEnableDoctorToShowPatientNumber(doctorUserId, clinicId);

                int[] ids = null;

                if (!string.IsNullOrEmpty(includeIds))
                {
                    ids = includeIds.Split(',').Select(int.Parse).ToArray();
                }
                // Normalized the same way as the name in PatientsHaveOperationRecords.
                term = BaseCommonHelper.SearchName(term);

                List<Patient> include = new List<Patient>();

                // Both queries load the place names that the projection below reads.
                var patients = db.Patients
                    .Include(s => s.Country)
                    .Include(s => s.Town)
                    .Include(s => s.State)
                    .Include(s => s.Township)
                    .Include(s => s.HeardAboutUs);

                // The term may match a name part, the patient code written as text, or the mobile
                // number. Results are sorted by first name and capped at 20, so an empty term
                // gives the clinic's first 20 patients.
                var list = await patients.Where(s => s.ClinicId == clinicId && (string.IsNullOrEmpty(term)
                || s.SearchName.Contains(term) || s.FirstName.Contains(term)
                || (!string.IsNullOrEmpty(s.SecondName) && s.SecondName.Contains(term))
                || (!string.IsNullOrEmpty(s.ThirdName) && s.ThirdName.Contains(term))
                || s.FourthName.Contains(term)
                || s.Code.ToString().Contains(term)
                || (!string.IsNullOrEmpty(s.Mobile) && s.Mobile.Contains(term)))).OrderBy(s => s.FirstName).Take(20).AsNoTracking().ToListAsync();

                if (ids != null)
                {
                    // The term does not apply to these patients, but the clinic does, so ids that
                    // belong to another clinic return nothing.
                    include = await patients.Where(s => s.ClinicId == clinicId && ids.Contains(s.PatientId)).AsNoTracking().ToListAsync();
                }

                // Distinct compares anonymous objects by all their property values, nested place
                // names included. A patient found by both queries therefore appears once, at its
                // place in the include list. The projection and Distinct are deferred and run when
                // the caller enumerates the result.
                return include.Concat(list).Select(s =>
                {
                    return new
                    {
                        PatientId = s.PatientId,
                        Code = s.Code,
                        FirstName = s.FirstName,
                        SecondName = s.SecondName,
                        ThirdName = s.ThirdName,
                        FourthName = s.FourthName,
                        FullName = s.FullName,
                        IdentityCardNumber = s.IdentityCardNumber,
                        Address = s.Address,
                        Mobile = showMobile ? s.Mobile : null,
                        Mobile2 = showMobile ? s.Mobile2 : null,
                        Note = s.Note,
                        Email = s.Email,
                        BloodType = s.BloodType,
                        Country = s.Country == null ? null : new { s.Country.NameAr, s.Country.NameEn },
                        Town = s.Town == null ? null : new { s.Town.NameAr, s.Town.NameEn },
                        State = s.State == null ? null : new { s.State.NameAr, s.State.NameEn },
                        Township = s.Township == null ? null : new { s.Township.NameAr, s.Township.NameEn },
                        HeardAboutUs = s.HeardAboutUs == null ? null : new { s.HeardAboutUs.NameAr, s.HeardAboutUs.NameEn },
                        GenderId = s.GenderId,
                        Birthdate = s.Birthdate,
                    };
                }).Distinct();
            }
            catch (Exception ex)
            {
                // Only the normalized term is logged; includeIds is not.
                await LogError(ex, term);
                return null;
            }
        }

        /// <summary>
        /// Returns null both when the clinic has no patient with this id and when an error occurs.
        /// Unlike the search results, it adds classification and surname and leaves out the
        /// separate name parts.
        /// </summary>
        public async Task<object> GetById(int patientId, int clinicId, string doctorUserId)
        {
            try
            {
                bool showMobile = await CheckEnableDoctorToShowPatientNumber(doctorUserId, clinicId);

                var patient = await db.Patients
                    .Include(s => s.Country)
                    .Include(s => s.State)
                    .Include(s => s.Town)
                    .Include(s => s.Township)
                    .Include(s => s.PatientClassification)
                    .Include(s => s.Surname)
                    .Include(s => s.HeardAboutUs).Where(p => p.PatientId == patientId && p.ClinicId == clinicId).Select(s => new
                    {
                        PatientId = s.PatientId,
                        Code = s.Code,
                        FullName = s.FullName,
                        IdentityCardNumber = s.IdentityCardNumber,
                        Address = s.Address,
                        Mobile = showMobile ? s.Mobile : null,
                        Mobile2 = showMobile ? s.Mobile2 : null,
                        Note = s.Note,
                        Email = s.Email,
                        BloodType = s.BloodType,
                        Country = s.Country == null ? null : new { s.Country.NameAr, s.Country.NameEn },
                        Town = s.Town == null ? null : new { s.Town.NameAr, s.Town.NameEn },
                        State = s.State == null ? null : new { s.State.NameAr, s.State.NameEn },
                        Township = s.Township == null ? null : new { s.Township.NameAr, s.Township.NameEn },
                        HeardAboutUs = s.HeardAboutUs == null ? null : new { s.HeardAboutUs.NameAr, s.HeardAboutUs.NameEn },
                        Classification = s.PatientClassification == null ? null : new { Name = s.PatientClassification.Name, Icon = s.PatientClassification.Icon, Color = s.PatientClassification.Color },
                        Surname = s.Surname == null ? null : s.Surname.Name,
                        GenderId = s.GenderId,
                        Birthdate = s.Birthdate,
                    }).FirstOrDefaultAsync();

                return patient;
            }
            catch (Exception ex)
            {
                await LogError(ex, patientId);
                return null;
            }
        }

        public async Task<object> Search(PatientSearchModel model, int clinicId, string doctorUserId)
        {
            try
            {
                // Looks up this user's doctor record in the clinic. If none exists, reading
                // ShowClinicPatients throws, which is logged, and the method returns null.
                bool showClinicPatient = (await db.Doctors.FirstOrDefaultAsync(s => s.ClinicId == clinicId && s.DoctorUser.Id == doctorUserId)).ShowClinicPatients;

                if (showClinicPatient)
                {
                    // Only doctors with ShowClinicPatients set reach the full search; everyone
                    // else gets null.
                    return await patientCommonHelper.Search(model, clinicId);
                }

                return null;
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                return null;
            }
        }
    }
}
