/*
 * Returns all booking statuses, sorted by their Order value and mapped through AutoMapper to view
 * models. It reads them from the database context inherited from BaseService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCore.Models.BookingSection;
using HealthyPlusModel;
using HealthyPlusModel.BookingSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.BookingSection
{
    public class BookingStatusService : BaseService, IBookingStatusService
    {
        public BookingStatusService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {

        }

        public async Task<List<BookingStatusViewModel>> GetAll(int clinicId)
        {
            // The sort runs in the database query before ToListAsync, so the mapped list keeps
            // that order.
            var data = await db.BookingStatuses.OrderBy(s => s.Order).ToListAsync();
            return Mapper.Map<List<BookingStatusViewModel>>(data);
        }
    }
}
