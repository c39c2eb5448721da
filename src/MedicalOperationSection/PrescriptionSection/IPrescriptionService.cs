/*
 * Adds a query for one patient's prescriptions within a given medical operation to the generic
 * contract, with Prescription as T1 and PrescriptionViewModel as the model.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DoctorModel.MedicalOperationSection.PrescriptionSection;
using HealthyPlusModel.MedicalOperationSection.PrescriptionSection;

namespace DoctorService.MedicalOperationSection.PrescriptionSection
{
    public interface IPrescriptionService : IBaseBusinessService<Prescription, PrescriptionViewModel>
    {
        Task<List<PrescriptionViewModel>> GetPatientPrescriptions(int medicalOperationId,int patientId, int clinicId, string doctorUserId);

    }
}
