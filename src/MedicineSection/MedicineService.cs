/*
 * Searches medicines by text and merges in medicines requested by id, returning anonymous
 * projections of their display fields. Any exception is logged with the search term and turned
 * into a null result.
 */
using Chronicle.Services;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
using HealthyPlusModel.MedicineSection;
using HealthyPlusModel;
using System.Linq;
using System.Collections.Generic;
using DoctorModel.MedicineSection;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.MedicineSection
{
    public class MedicineService : BaseService, IMedicineService
    {

        public MedicineService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger,
                httpContextAccessor)
        {
        }

        public async Task<object> SearchByTerm(string term, string includeIds, int clinicId, string doctorUserId)
        {
            try
            {

                int[] ids = null;

                // includeIds is comma-separated, so "3,7" gives [3, 7]. A blank or non-numeric
                // entry makes int.Parse throw, and the catch below turns that into null.
                if (!string.IsNullOrEmpty(includeIds))
                {
                    ids = includeIds.Split(',')
                    .Select(int.Parse)
                    .ToArray();
                }

                // Matching is case-insensitive because both the term and the columns are lowered.
                // A null or empty term matches every medicine.
                term = term?.ToLower();

                List<Medicine> include = new List<Medicine>();


                // At most 20 matches are returned, ordered by Title.
                var list = await db.Medicines
                                 .Where(s => string.IsNullOrEmpty(term) ||
                                             s.TradeName.ToLower().Contains(term) ||
                                             s.Title.ToLower().Contains(term) ||
                                             s.ScientificName.ToLower().Contains(term))
                                 .OrderBy(s => s.Title)
                                 .Take(20)
                                 .AsNoTracking()
                                 .ToListAsync();


                if (ids != null)
                {
                    include = await db.Medicines
                   .Where(s => ids.Contains(s.MedicineId))
                   .AsNoTracking()
                   .ToListAsync();
                }

                // Included medicines come first. Distinct compares all projected values, so a
                // medicine that was both included and matched appears only once.
                return include.Concat(list)
                    .Select(s => new
                    {
                        s.MedicineId,
                        s.Key,
                        s.TradeName,
                        s.ScientificName,
                        s.Price,
                        s.Image,
                        s.Description,
                        s.Title
                    }).Distinct();

            }

            catch (System.Exception ex)
            {
                // The term passed here is the lowered form, not the original input.
                await LogError(ex, term);

                return null;
            }
        }


       
    }
}
