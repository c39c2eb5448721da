/*
 * Keeps each clinic's list of follow-up infertility techniques. Reading fills an empty clinic with
 * six default names. Inserting rejects names that are blank or already used. Editing renames an
 * existing row after the same checks. Names are trimmed first so that stored values and duplicate
 * checks agree, and every rejected request returns null.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;
using Microsoft.AspNetCore.Http;

namespace DoctorService.MedicalOperationSection.InfertilitySection.Lookup
{
    public class MP_FollowUpInfertilityTechniqueService : BaseBusinessService<MP_FollowUpInfertilityTechnique, MP_FollowUpInfertilityTechniqueViewModel>,
        IMP_FollowUpInfertilityTechniqueService
    {
        /// <summary>
        /// List position sets the seeded code: "PICSI" gets 1 and "TESA" gets 6.
        /// </summary>
        private static readonly string[] DefaultNames =
        {
            "PICSI",
            "ZyMot",
            "Embryoscope",
            "Artificial Oocyte Activation",
            "Testicular FNA",
            "TESA"
        };

        public MP_FollowUpInfertilityTechniqueService(HealthyPlusContext db,
            IExternalApiLoggingService externalLogService,
            IMapper mapper,
            IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor)
            : base(db, externalLogService, mapper, errorLogger, httpContextAccessor) { }

        public override async Task<List<MP_FollowUpInfertilityTechniqueViewModel>> GetAll(int clinicId, string doctorUserId)
        {
            // Runs and saves before the base read, so that read starts only after any defaults are
            // stored.
            await FollowUpInfertilityLookupHelper.EnsureDefaultsAsync(
                db,
                dbSet,
                clinicId,
                doctorUserId,
                DefaultNames,
                name => new MP_FollowUpInfertilityTechnique { Name = name });
            return await base.GetAll(clinicId, doctorUserId);
        }

        public override async Task<MP_FollowUpInfertilityTechniqueViewModel> Insert(MP_FollowUpInfertilityTechniqueViewModel model, int clinicId, string doctorUserId)
        {
            // Whitespace-only names are refused here, before any query runs.
            if (!FollowUpInfertilityLookupHelper.TryNormalizeName(model.Name, out var normalizedName))
            {
                return null;
            }

            // Duplicates are judged per clinic, so another clinic's "ZyMot" does not block this
            // one.
            if (await FollowUpInfertilityLookupHelper.IsDuplicateNameAsync(dbSet, clinicId, normalizedName))
            {
                return null;
            }

            model.Name = normalizedName;
            return await base.Insert(model, clinicId, doctorUserId);
        }

        public override async Task<MP_FollowUpInfertilityTechniqueViewModel> Edit(MP_FollowUpInfertilityTechniqueViewModel model, int clinicId, string doctorUserId)
        {
            // The id checks come first, so a null or zero id returns null without touching the
            // database.
            if (!model.MP_FollowUpInfertilityTechniqueId.HasValue || model.MP_FollowUpInfertilityTechniqueId.Value <= 0)
            {
                return null;
            }

            if (!FollowUpInfertilityLookupHelper.TryNormalizeName(model.Name, out var normalizedName))
            {
                return null;
            }

            var id = model.MP_FollowUpInfertilityTechniqueId.Value;
            // An id with no matching row also returns null, which is the same result as a rejected
            // name.
            var entity = await GetById(id, clinicId);
            if (entity == null)
            {
                return null;
            }

            // Passes the key's property name so the helper can skip this row; renaming row 4 from
            // "TESA" to "TESA" is therefore allowed.
            var isDuplicate = await FollowUpInfertilityLookupHelper.IsDuplicateNameForEditAsync(
                dbSet,
                clinicId,
                normalizedName,
                id,
                nameof(MP_FollowUpInfertilityTechnique.MP_FollowUpInfertilityTechniqueId));
            if (isDuplicate)
            {
                return null;
            }

            entity.Name = normalizedName;
            entity.ModifiedId = doctorUserId;
            // Uses UTC, matching the creation time set during seeding.
            entity.ModifiedDate = DateTime.UtcNow;

            await db.SaveChangesAsync();
            return Mapper.Map<MP_FollowUpInfertilityTechniqueViewModel>(entity);
        }
    }
}
