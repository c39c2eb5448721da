/*
 * Serves each clinic's list of follow-up infertility operations. The first read seeds two default
 * names. Inserts and edits are refused when the name is blank or already used in the clinic. Every
 * refusal returns null rather than throwing. Names are trimmed before they are checked or stored,
 * so the duplicate check compares the same text that gets saved.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;
using Microsoft.AspNetCore.Http;

namespace DoctorService.MedicalOperationSection.InfertilitySection.Lookup
{
    public class MP_FollowUpInfertilityOperationService : BaseBusinessService<MP_FollowUpInfertilityOperation, MP_FollowUpInfertilityOperationViewModel>,
        IMP_FollowUpInfertilityOperationService
    {
        /// <summary>
        /// Seeded in this order, so "Drew" gets code 1 and "Transfer" gets code 2.
        /// </summary>
        private static readonly string[] DefaultNames =
        {
            "Drew",
            "Transfer"
        };

        public MP_FollowUpInfertilityOperationService(HealthyPlusContext db,
            IExternalApiLoggingService externalLogService,
            IMapper mapper,
            IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor)
            : base(db, externalLogService, mapper, errorLogger, httpContextAccessor) { }

        public override async Task<List<MP_FollowUpInfertilityOperationViewModel>> GetAll(int clinicId, string doctorUserId)
        {
            // Seeding is awaited and saved before the base read runs, and the requesting user is
            // recorded as creator of any seeded rows.
            await FollowUpInfertilityLookupHelper.EnsureDefaultsAsync(
                db,
                dbSet,
                clinicId,
                doctorUserId,
                DefaultNames,
                name => new MP_FollowUpInfertilityOperation { Name = name });
            return await base.GetAll(clinicId, doctorUserId);
        }

        public override async Task<MP_FollowUpInfertilityOperationViewModel> Insert(MP_FollowUpInfertilityOperationViewModel model, int clinicId, string doctorUserId)
        {
            if (!FollowUpInfertilityLookupHelper.TryNormalizeName(model.Name, out var normalizedName))
            {
                return null;
            }

            // The check uses the trimmed name, so " Transfer " is rejected when "Transfer" already
            // exists in the same clinic.
            if (await FollowUpInfertilityLookupHelper.IsDuplicateNameAsync(dbSet, clinicId, normalizedName))
            {
                return null;
            }

            // The caller's model is changed in place, so the base insert stores the trimmed name.
            model.Name = normalizedName;
            return await base.Insert(model, clinicId, doctorUserId);
        }

        public override async Task<MP_FollowUpInfertilityOperationViewModel> Edit(MP_FollowUpInfertilityOperationViewModel model, int clinicId, string doctorUserId)
        {
            // A missing or non-positive id fails before any database query runs.
            if (!model.MP_FollowUpInfertilityOperationId.HasValue || model.MP_FollowUpInfertilityOperationId.Value <= 0)
            {
                return null;
            }

            if (!FollowUpInfertilityLookupHelper.TryNormalizeName(model.Name, out var normalizedName))
            {
                return null;
            }

            var id = model.MP_FollowUpInfertilityOperationId.Value;
            var entity = await GetById(id, clinicId);
            if (entity == null)
            {
                return null;
            }

            // The row's own id is excluded, so saving it under its current name passes.
            var isDuplicate = await FollowUpInfertilityLookupHelper.IsDuplicateNameForEditAsync(
                dbSet,
                clinicId,
                normalizedName,
                id,
                nameof(MP_FollowUpInfertilityOperation.MP_FollowUpInfertilityOperationId));
            if (isDuplicate)
            {
                return null;
            }

            // Only the name and the modification fields change; any other values on the incoming
            // model are ignored.
            entity.Name = normalizedName;
            entity.ModifiedId = doctorUserId;
            entity.ModifiedDate = DateTime.UtcNow;

            // These assignments reach the database only if GetById returned an entity tracked by
            // db.
            await db.SaveChangesAsync();
            return Mapper.Map<MP_FollowUpInfertilityOperationViewModel>(entity);
        }
    }
}
