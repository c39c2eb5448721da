/*
 * Finds a clinic's doctors for a pick list: it loads the doctors named by id, then up to 20 that
 * match a search term, and returns the named ones first.
 */
using Chronicle.Services;
using HealthyPlusModel;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusCommonHelper.MedicalStaffSection
{
    public class DoctorCommonHelper : BaseCommonHelper, IDoctorCommonHelper
    {
        public DoctorCommonHelper(HealthyPlusContext context, IExternalApiLoggingService externalLogService,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor)
            : base(context, externalLogService, errorLogger, httpContextAccessor)
        {
        }

        /// <summary>
        /// includeIds goes through int.Parse, so any part that is not a number throws
        /// FormatException. "3,8" loads doctors 3 and 8 only if they belong to the clinic.
        /// </summary>
        public async Task<object> SearchByTerm(string term, string includeIds, int clinicId, bool showMobile)
        {
            int[] ids = null;
            if (!string.IsNullOrEmpty(includeIds))
            {
                ids = includeIds.Split(',').Select(int.Parse).ToArray();
            }
            // The term is lowered and compared with lowered names, so name matching ignores case;
            // code and mobile match when their text contains the term.
            term = term?.ToLower();

            List<Doctor> include = new List<Doctor>();
            // An empty term matches every doctor; in both cases only the first 20 by name come
            // back, and mobiles are shown only when showMobile is set.
            var list = await db.Doctors.Where(s => s.ClinicId == clinicId && (string.IsNullOrEmpty(term)
                || s.Name.ToLower().Contains(term)
                || s.Code.ToString().Contains(term)
                || (!string.IsNullOrEmpty(s.Mobile) && s.Mobile.Contains(term)))).OrderBy(s => s.Name).Take(20).AsNoTracking().ToListAsync();

            if (ids != null)
            {
                include = await db.Doctors.Where(s => s.ClinicId == clinicId && ids.Contains(s.DoctorId)).AsNoTracking().ToListAsync();
            }

            // Included doctors come first; one also found by the term is returned once.
            return include.Concat(list).Select(s => new
            {
                s.DoctorId,
                s.Code,
                s.Name,
                s.Degree,
                s.GenderId,
                Mobile = showMobile ? s.Mobile : null
            }).Distinct();
        }
    }
}
