/*
 * Declares three service contracts for follow-up infertility lookup lists: techniques, operations
 * and transfer types. None adds members to the generic IBaseBusinessService, so callers use only
 * its shared insert, read, edit and delete for each entity and view model pair.
 */
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;

namespace DoctorService.MedicalOperationSection.InfertilitySection.Lookup
{
    public interface IMP_FollowUpInfertilityTechniqueService : IBaseBusinessService<MP_FollowUpInfertilityTechnique, MP_FollowUpInfertilityTechniqueViewModel>
    {
    }

    public interface IMP_FollowUpInfertilityOperationService : IBaseBusinessService<MP_FollowUpInfertilityOperation, MP_FollowUpInfertilityOperationViewModel>
    {
    }

    public interface IMP_FollowUpInfertilityTransferTypeService : IBaseBusinessService<MP_FollowUpInfertilityTransferType, MP_FollowUpInfertilityTransferTypeViewModel>
    {
    }
}
