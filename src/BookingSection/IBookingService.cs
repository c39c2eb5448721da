/*
 * Declares the booking search used in a doctor's session, scoped by clinic id and doctor user id.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.BookingSection;

namespace DoctorService.BookingSection
{
    public interface IBookingService : IBaseService
    {
        Task<SearchResponseViewModel> Search(BookingSearchModel model, int clinicId, string doctorUserId);
    }
}
