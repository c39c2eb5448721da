using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Chronicle.Services;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCommonHelper
{
    /// <summary>
    /// Base of the services and helpers: the database, error logging, the clinic's settings and
    /// the stamps every stored row carries.
    /// </summary>
    public class BaseCommonHelper
    {
        private static readonly JsonSerializerOptions logJsonOptions = new() { ReferenceHandler = ReferenceHandler.IgnoreCycles };
        private static readonly JsonSerializerOptions configJsonOptions = new(JsonSerializerDefaults.Web);

        protected readonly HealthyPlusContext db;
        protected readonly IExternalApiLoggingService externalLogService;
        protected readonly IErrorLoggingService errorLogger;
        protected readonly IHttpContextAccessor httpContextAccessor;

        public BaseCommonHelper(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
        {
            db = context;
            this.externalLogService = externalLogService;
            this.errorLogger = errorLogger;
            this.httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Hands the error, the data it happened on (as JSON) and the request path to the error
        /// logger.
        /// </summary>
        public async Task LogError(Exception ex, object data = null)
        {
            var json = JsonSerializer.Serialize(data, logJsonOptions);
            await errorLogger.LogErrorAsync(ex, json, httpContextAccessor?.HttpContext?.Request.Path.Value);
        }

        /// <summary>
        /// The clinic's settings of the given kind, or new settings when the clinic has none.
        /// </summary>
        public async Task<T> ClinicConfig<T>(int clinicId, ClinicConfigTypeEnum type) where T : new()
        {
            var config = await db.ClinicConfigs.AsNoTracking().FirstOrDefaultAsync(s => s.ClinicId == clinicId && s.TypeId == type);
            if (string.IsNullOrWhiteSpace(config?.Json))
            {
                return new T();
            }
            return JsonSerializer.Deserialize<T>(config.Json, configJsonOptions) ?? new T();
        }

        /// <summary>
        /// The form a name is searched in (Patient.SearchName): trimmed, inner spaces collapsed,
        /// lower case. Null stays null.
        /// </summary>
        public static string SearchName(string name)
        {
            return name == null ? null : Regex.Replace(name.Trim(), @"\s+", " ").ToLowerInvariant();
        }

        /// <summary>
        /// Stamps a new row: its clinic, the next code of its kind in that clinic, its creator and
        /// creation date.
        /// </summary>
        public async Task<T> Set4C<T>(T entity, int clinicId, string userId) where T : class, IClinicInterface, IUserOperationInterface
        {
            // Rows added but not saved yet count too, so several rows stamped before one save get
            // codes one after another.
            var saved = await db.Set<T>().Where(s => s.ClinicId == clinicId).MaxAsync(s => (int?)s.Code) ?? 0;
            var added = db.Set<T>().Local.Where(s => s.ClinicId == clinicId && s != entity).Select(s => s.Code).DefaultIfEmpty(0).Max();
            entity.ClinicId = clinicId;
            entity.Code = Math.Max(saved, added) + 1;
            entity.CreatedId = userId;
            entity.CreatedDate = DateTime.UtcNow;
            return entity;
        }

        /// <summary>
        /// Stamps a changed row with its modifier and modification date.
        /// </summary>
        public static T Set2M<T>(T entity, string userId) where T : IUserOperationInterface
        {
            entity.ModifiedId = userId;
            entity.ModifiedDate = DateTime.UtcNow;
            return entity;
        }
    }

    public static class BaseCommonHelperExtensions
    {
        /// <summary>
        /// BaseCommonHelper.Set2M as an extension: item.Set2M(userId).
        /// </summary>
        public static T Set2M<T>(this T entity, string userId) where T : IUserOperationInterface
        {
            return BaseCommonHelper.Set2M(entity, userId);
        }
    }
}
