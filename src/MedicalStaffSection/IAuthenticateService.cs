/*
 * Declares two ways to check authentication: from a token request, or from an already loaded
 * doctor user.
 */
using System.Threading.Tasks;
using HealthyPlusCore.Models.Security;
using HealthyPlusModel.MedicalStaffSection;

namespace DoctorService.MedicalStaffSection
{
    public interface IAuthenticateService
    {
        Task<IsAuthenticatedModel> IsAuthenticated(TokenRequest request);

        Task<IsAuthenticatedModel> IsAuthenticated(DoctorUser user);
    }
}
