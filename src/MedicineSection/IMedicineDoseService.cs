/*
 * Declares the medicine dose service contract, which adds nothing to the generic base business
 * service.
 */
using DoctorModel.MedicineSection;
using HealthyPlusModel.MedicineSection;

namespace DoctorService.MedicineSection
{
    public interface IMedicineDoseService : IBaseBusinessService<MedicineDose, MedicineDoseViewModel>
    {
    }
}
