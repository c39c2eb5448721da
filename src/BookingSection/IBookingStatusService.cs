/*
 * Declares lookup of the booking status list, which takes a clinic id and returns view models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using HealthyPlusCore.Models.BookingSection;

namespace DoctorService.BookingSection
{
    public interface IBookingStatusService : IBaseService
    {
        Task<List<BookingStatusViewModel>> GetAll(int clinicId);
    }
}
