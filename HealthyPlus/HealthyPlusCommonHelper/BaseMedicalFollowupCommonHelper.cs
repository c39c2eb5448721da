/*
 * Shared view and edit logic for medical-operation sheets made of follow-up rows; subclasses only
 * supply how to read a row's id and a view model's id, and how to copy the editable fields. View
 * loads the operation with its patient, doctor and branch, then its rows in code order. Edit
 * matches incoming items to the operation's stored rows by id, updates the matches, adds the rest
 * as newly coded rows, removes the ids listed as deleted, and writes all of it in one
 * SaveChangesAsync. Every lookup is limited to the given clinic.
 */
using Chronicle.Services;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCommonHelper.MedicalOperationSection.CosmeticSection
{
    /// <summary>
    /// View and edit of a medical operation whose sheet is a list of follow-up rows: T1 is the
    /// stored row, T2 its view model, TPage the sheet's page model.
    /// </summary>
    public abstract class BaseMedicalFollowupCommonHelper<T1, T2, TPage> : BaseCommonHelper
        where T1 : BaseMedicalOperationTable, new()
        where TPage : BaseMedicalPageModel<T2>
    {
        protected BaseMedicalFollowupCommonHelper(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(context, externalLogService, errorLogger, httpContextAccessor)
        {
        }

        /// <summary>
        /// The id of a stored row, compared in Edit with ModelId and with the ids in
        /// Followup_Deleted.
        /// </summary>
        protected abstract int RowId(T1 row);

        /// <summary>
        /// The id a view model carries. Null, or an id that matches no row of this operation, makes
        /// Edit add a new row.
        /// </summary>
        protected abstract int? ModelId(T2 item);

        /// <summary>
        /// Copies the editable fields of the view model onto the row.
        /// </summary>
        protected abstract void Copy(T2 item, T1 row);

        /// <summary>
        /// Throws when the operation is not the clinic's. The patient's mobile is null unless
        /// showPatientMobile is set, and ClinicBranch is null when no branch matches. Followup
        /// holds the stored rows themselves, ordered by Code.
        /// </summary>
        public async Task<object> View(int id, int clinicId, bool showPatientMobile)
        {
            var operation = await db.MedicalOperations.AsNoTracking()
                .Where(s => s.MedicalOperationId == id && s.ClinicId == clinicId)
                .Select(s => new
                {
                    s.MedicalOperationId,
                    s.Code,
                    s.MedicalOperationTypeId,
                    s.OperationDate,
                    s.Notes,
                    Patient = new { s.PatientId, s.Patient.Code, s.Patient.FullName, Mobile = showPatientMobile ? s.Patient.Mobile : null },
                    Doctor = new { s.DoctorId, s.Doctor.Name },
                    ClinicBranch = db.ClinicBranches.Where(b => b.ClinicBranchId == s.ClinicBranchId).Select(b => new { b.ClinicBranchId, b.Name }).FirstOrDefault()
                })
                .FirstOrDefaultAsync() ?? throw new Exception($"Medical operation with id = {id} not found");
            var followup = await db.Set<T1>().AsNoTracking()
                .Where(s => s.MedicalOperationId == id && s.ClinicId == clinicId)
                .OrderBy(s => s.Code).ToListAsync();
            return new
            {
                operation.MedicalOperationId,
                operation.Code,
                operation.MedicalOperationTypeId,
                operation.OperationDate,
                operation.Notes,
                operation.Patient,
                operation.Doctor,
                operation.ClinicBranch,
                Followup = followup
            };
        }

        public async Task Edit(TPage pageModel, int medicalOperationId, UserTypeEnum userType, int clinicId, string userId)
        {
            var operation = await db.MedicalOperations.AsNoTracking()
                .FirstOrDefaultAsync(s => s.MedicalOperationId == medicalOperationId && s.ClinicId == clinicId)
                ?? throw new Exception($"Medical operation with id = {medicalOperationId} not found");
            // The rows are loaded tracked, so the changes made by Copy and Set2M are saved.
            // Loading them once lets every item be matched in memory.
            var rows = await db.Set<T1>().Where(s => s.MedicalOperationId == medicalOperationId && s.ClinicId == clinicId).ToListAsync();
            foreach (var item in pageModel.Followup ?? new List<T2>())
            {
                var row = rows.FirstOrDefault(s => RowId(s) == ModelId(item));
                if (row != null)
                {
                    Copy(item, row);
                    Set2M(row, userId);
                    continue;
                }
                // A new row takes the operation's branch. Set4C then sets its clinic, code and
                // creator, and it also counts rows added earlier in this loop. For example, with a
                // highest stored code of 4, two new items get codes 5 and 6.
                row = new T1 { MedicalOperationId = medicalOperationId, ClinicBranchId = operation.ClinicBranchId };
                Copy(item, row);
                row = await Set4C(row, clinicId, userId);
                row.CreatedByType = userType;
                await db.Set<T1>().AddAsync(row);
            }
            if (pageModel.Followup_Deleted != null && pageModel.Followup_Deleted.Count > 0)
            {
                // Only rows of this operation can be removed; a deleted id that matches none of
                // its rows is ignored.
                db.Set<T1>().RemoveRange(rows.Where(s => pageModel.Followup_Deleted.Contains(RowId(s))));
            }
            await db.SaveChangesAsync();
        }
    }
}
