/*
 * Searches and totals operation records for one clinic, restricted to what a doctor user may see.
 * GenerateQuery builds one filtered, ordered, no-tracking query that both public methods use.
 * Search counts all matches and returns one page of a nested projection. SearchTotal loads every
 * match and adds up money figures in memory. Both log any exception together with the search model
 * and return null, so null means failure, not an empty result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DoctorModel.OperationRecordSection;
using HealthyPlusCore.Models;
using HealthyPlusCore.Helpers;
using HealthyPlusCore.Enums.Table;
using Chronicle.Services;
using AutoMapper;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.OperationRecordSection
{
    public class OperationRecordService : BaseService, IOperationRecordService
    {
        /// <summary>
        /// Only passes the dependencies to the base class, which supplies db and the LogError and
        /// GetDoctorId helpers used below.
        /// </summary>
        public OperationRecordService(HealthyPlusModel.HealthyPlusContext db, IExternalApiLoggingService externalLogService,
            IMapper mapper, Chronicle.Services.IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor) : base(db,  externalLogService, mapper, errorLogger, httpContextAccessor)
        {
        }

        public async Task<SearchResponseViewModel> Search(OperationRecordSearchModel model, int clinicId, string doctorUserId)
        {
            try
            {
                // GenerateQuery throws when the doctor user id is unknown; the catch below turns
                // that into a null result.
                var query = await GenerateQuery(model, clinicId, doctorUserId);
                SearchResponseViewModel res = new SearchResponseViewModel();
                // Total is counted over the whole filtered query before paging, so the client gets
                // the full match count alongside a single page.
                res.Total = await query.CountAsync();
                // Optional navigations such as classification, nurse, category and device are
                // tested for null so they come out as null rather than objects with empty fields.
                // Paging follows the ordering from GenerateQuery, so Skip 20 with Take 10 returns
                // the 21st to 30th records, newest first.
                res.Data = await query.Select(op => new
                {
                    op.OperationRecordId,
                    op.OperationDate,
                    op.OperationTime,
                    op.Notes,
                    op.Code,
                    Branch = new
                    {
                        op.ClinicBranchId,
                        Name = op.ClinicBranch.Name
                    },
                    Doctor = new
                    {
                        op.DoctorId,
                        Name = op.Doctor.Name
                    },
                    Patient = new
                    {
                        op.PatientId,
                        FullName = op.Patient.FullName,
                        Code = op.Patient.Code
                    },
                    PatientClassification = op.Patient.PatientClassification == null ? null : new
                    {
                        op.Patient.PatientClassificationId,
                        op.Patient.PatientClassification.Name
                    },
                    Nurse = op.Nurse == null ? null : new
                    {
                        op.NurseId,
                        op.Nurse.Name
                    },
                    Operation = new
                    {
                        op.Operation.Name,
                        op.Operation.Cost,
                        op.OperationId,
                        OperationCategory = op.Operation.OperationCategory == null ? null : new
                        {
                            op.Operation.OperationCategoryId,
                            op.Operation.OperationCategory.Name
                        }
                    },
                    Device = op.Device == null ? null : new
                    {
                        op.DeviceId,
                        op.Device.Name,
                        op.Device.DeviceTypeId
                    },
                    Files = op.PatientFile.Select(s => new
                    {
                        s.Name,
                        s.PatientFileId,
                        s.Code
                    }),
                    Drugs = op.OperationRecordDrug.Select(d => new
                    {
                        d.OperationRecordDrugId,
                        d.DrugId,
                        d.DrugUnitId,
                        d.ClinicStockId,
                        d.Count,
                        d.Notes,
                        DrugName = d.Drug.Name,
                        UnitName = d.DrugUnit.Unit.Name,
                        UnitId = d.DrugUnit.UnitId,
                        d.Code,
                        d.ExpirationDate,
                    })
                }).Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync();
                return res;
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                return null;
            }
        }

        public async Task<object> SearchTotal(OperationRecordSearchModel model, int clinicId, string doctorUserId)
        {
            try
            {
                var query = await GenerateQuery(model, clinicId, doctorUserId);
                // The consumable and receipt sums are worked out per record in the query. Only
                // these few columns are loaded, but every matching record is read, with no paging.
                var records = await query.Select(y => new {
                    y.Cost,
                    y.Count,
                    y.Discount,
                    y.DoctorCost,
                    y.OperationDate,
                    y.EndDate,
                    y.Operation.RelatedToTime,
                    ConsumableTotal = y.OperationRecordConsumable.Sum(c => c.Price),
                    PaidTotal = y.OperationRecordReceipt.Sum(r => r.Paid)
                }).ToListAsync();
                // TotalCost per record is Cost × Count − Discount, e.g. 100 × 3 − 20 = 280.
                // PerDayTotalCost covers only time-related operations with no end date. It charges
                // each day from OperationDate through today inclusive: started two days ago, Cost
                // 50 and Discount 10 give 50 × 3 − 10 = 140. ProfitTotal is the TotalCost figure
                // minus what was paid, e.g. 280 − 200 = 80.
                return new
                {
                    TotalCost = records.Sum(y => y.Cost * y.Count - y.Discount),
                    PerDayTotalCost = records.Where(s=> s.RelatedToTime && s.EndDate == null).Sum(s => s.Cost * ((DateTime.Today - s.OperationDate).Days + 1)-s.Discount),
                    ConsumableTotal = records.Sum(y => y.ConsumableTotal),
                    DoctorCost = records.Sum(y => y.DoctorCost),
                    ProfitTotal = records.Sum(y => -y.PaidTotal + y.Cost * y.Count- y.Discount),
                    PaidTotal = records.Sum(y => y.PaidTotal)
                };
            }
            catch (Exception ex)
            {
                await LogError(ex, model);
                return null;
            }
        }

        private async Task<IQueryable<OperationRecord>> GenerateQuery(OperationRecordSearchModel model, int clinicId, string doctorUserId)
        {
            // Doctor is included because its IsDoctorAdmin flag decides below whether the query is
            // limited to this doctor's own records.
            var doctorUser = await db.DoctorUsers.Include(d=> d.Doctor).FirstOrDefaultAsync(s => s.Id == doctorUserId) ??
                             throw new Exception("Wrong Doctor User Id");
            var isDoctorAdmin = doctorUser.Doctor.IsDoctorAdmin;
            // An admin doctor sees every record in the clinic; any other doctor sees only records
            // whose DoctorId matches this id.
            var doctorId = await GetDoctorId(doctorUserId);
            // The date bounds are widened to whole days, 00:00:00 on the start day to 23:59:59 on
            // the end day. They are written back into the caller's model, so that object is
            // changed by the search.
            model.OperationDateFrom = DateTimeHelper.ChangeTime(model.OperationDateFrom, 0, 0, 0, 0);
            model.OperationDateTo = DateTimeHelper.ChangeTime(model.OperationDateTo, 23, 59, 59, 0);
            // Each filter is skipped when its criterion is null or, for Notes, empty. A category
            // filter leaves out operations that have no category. Notes match as a substring.
            // Records are ordered by operation date and then creation date, both newest first. The
            // Includes do not change what the Select projections in this class load.
            return db.OperationRecords
                .Include(s => s.ClinicBranch)
                .Include(s => s.Doctor)
                .Include(s => s.Nurse)
                .Include(s => s.Patient)
                .Include(s => s.Operation)
                .ThenInclude(s=> s.OperationCategory)
                .Include(s => s.Device)
                .Include(s => s.DeviceLaser)
                .Include(s => s.PatientFile)
                .Include(s => s.OperationRecordDrug).ThenInclude(s => s.Drug)
                .Include(s => s.OperationRecordDrug).ThenInclude(s => s.DrugUnit).ThenInclude(s=> s.Unit)
                .Include(s => s.Patient).ThenInclude(p => p.PatientClassification)
                .Where(s =>
                    s.ClinicId == clinicId
                    && (isDoctorAdmin || s.DoctorId == doctorId)
                    && (model.PatientId == null || s.PatientId == model.PatientId)
                    && (model.OperationList == null || model.OperationList.Contains(s.OperationId))
                    && (model.OperationCategoryList == null || (s.Operation.OperationCategoryId != null && model.OperationCategoryList.Contains((int)s.Operation.OperationCategoryId)))
                    && (string.IsNullOrEmpty(model.Notes) || (!string.IsNullOrEmpty(s.Notes) && s.Notes.Contains(model.Notes)))
                    && (model.OperationDateFrom == null || s.OperationDate >= model.OperationDateFrom)
                    && (model.OperationDateTo == null || s.OperationDate <= model.OperationDateTo)
                    && (model.IsDoctorCase == null || s.IsDoctorCase == model.IsDoctorCase)
                    && (model.Code == null || s.Code == model.Code)
                    && (model.PatientClassificationId == null || s.Patient.PatientClassificationId == model.PatientClassificationId))
                .OrderByDescending(s => s.OperationDate)
                .ThenByDescending(s => s.CreatedDate)
                .AsNoTracking();
        }
    }
}
