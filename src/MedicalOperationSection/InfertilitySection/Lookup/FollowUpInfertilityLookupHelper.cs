/*
 * Shared helpers for lookup lists scoped to a clinic. One trims a name and rejects blanks. Two ask
 * the database whether the clinic already has a row with that name; the edit variant skips the
 * row's own key. The last fills an empty clinic with numbered default rows in a single save.
 */
using HealthyPlusModel;
using HealthyPlusModel.Interface;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.MedicalOperationSection.InfertilitySection.Lookup
{
    internal static class FollowUpInfertilityLookupHelper
    {
        internal static bool TryNormalizeName(string name, out string normalizedName)
        {
            // A null name becomes empty, so null, empty and whitespace-only input all return
            // false; "  Drew " yields "Drew" and true.
            normalizedName = name?.Trim() ?? string.Empty;
            return !string.IsNullOrWhiteSpace(normalizedName);
        }

        internal static async Task<bool> IsDuplicateNameAsync<TEntity>(
            DbSet<TEntity> dbSet,
            int clinicId,
            string name)
            where TEntity : class, INameInterface
        {
            return await dbSet.AnyAsync(item => item.ClinicId == clinicId && item.Name == name);
        }

        internal static async Task<bool> IsDuplicateNameForEditAsync<TEntity>(
            DbSet<TEntity> dbSet,
            int clinicId,
            string name,
            int currentId,
            string idPropertyName)
            where TEntity : class, INameInterface
        {
            // EF.Property lets this generic query compare the key column by its name, so the row
            // being edited is not counted as its own duplicate.
            return await dbSet.AnyAsync(item =>
                item.ClinicId == clinicId &&
                item.Name == name &&
                EF.Property<int>(item, idPropertyName) != currentId);
        }

        internal static async Task EnsureDefaultsAsync<TEntity>(
            HealthyPlusContext db,
            DbSet<TEntity> dbSet,
            int clinicId,
            string userId,
            IEnumerable<string> defaultNames,
            Func<string, TEntity> factory)
            where TEntity : class, IClinicInterface, IUserOperationInterface
        {
            // Seeding runs only when no row at all exists for the clinic, so a single custom item
            // is enough to block the defaults.
            var hasAnyItem = await dbSet.AnyAsync(item => item.ClinicId == clinicId);
            if (hasAnyItem)
            {
                return;
            }

            var now = DateTime.UtcNow;
            var code = 1;

            foreach (var defaultName in defaultNames)
            {
                var item = factory(defaultName);
                // Codes follow list order starting at 1, so two names get codes 1 and 2, and every
                // seeded row shares the same CreatedDate.
                item.Code = code++;
                item.ClinicId = clinicId;
                item.CreatedId = userId;
                item.CreatedDate = now;
                await dbSet.AddAsync(item);
            }

            await db.SaveChangesAsync();
        }
    }
}
