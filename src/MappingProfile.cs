/*
 * AutoMapper profile that converts the stored entities into the models the doctor services
 * exchange. Maps that end in ReverseMap also turn a model back into an entity for saving; the
 * entries near the top have no ReverseMap and so only map from entity to model. Two pairs are
 * written out by hand in both directions. Prescriptions leave their items out of the inbound map,
 * and infertility visits convert TechniqueIds between a comma-joined string and a list of ints.
 */
using AutoMapper;
using DoctorModel.DrugSection;
using DoctorModel.MedicalOperationSection.CosmeticSection.Lookup;
using DoctorModel.MedicalOperationSection.DietSection;
using DoctorModel.MedicalOperationSection.PrescriptionSection;
using DoctorModel.MedicalStaffSection;
using DoctorModel.MedicineSection;
using HealthyPlusCore.Models.BookingSection;
using HealthyPlusCore.Models.ClinicSection;
using HealthyPlusCore.Models.DeviceSection;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusCore.Models.OperationSection;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusCore.Models.Security;
using HealthyPlusModel.BookingSection;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.DeviceSection;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.MedicalOperationSection;
using HealthyPlusModel.MedicalOperationSection.AntenatalSection;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection.Lookup;
using HealthyPlusModel.MedicalOperationSection.DietSection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel.MedicalOperationSection.PrescriptionSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.MedicineSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;

namespace DoctorService
{
    /// <summary>
    /// The maps between the stored entities and the models the services exchange with callers.
    /// </summary>
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // One-way maps: clinic, branch, device, drug company, booking status, operation and
            // category entities become view models, but those models have no map back to the
            // entities.
            CreateMap<Clinic, ClinicViewModel>();
            CreateMap<ClinicBranch, ClinicBranchViewModel>();
            CreateMap<Device, DeviceViewModel>();
            CreateMap<DrugCompany, DrugCompanyViewModel>();
            CreateMap<BookingStatus, BookingStatusViewModel>();
            CreateMap<Operation, OperationViewModel>();
            CreateMap<OperationCategory, OperationCategoryViewModel>();
            // A Doctor maps to DoctorUserViewModel, and a refresh token entity maps to
            // RefreshTokenDto.
            CreateMap<Doctor, DoctorUserViewModel>();
            CreateMap<DoctorRefreshToken, RefreshTokenDto>();
            CreateMap<MedicalOperationType, MedicalOperationTypeViewModel>();
            // ReverseMap makes MedicalOperation the only entity in this first group that a model
            // can be mapped back into.
            CreateMap<MedicalOperation, MedicalOperationViewModel>().ReverseMap();

            // Per-clinic doses, patient files and the four lookup lists map both ways.
            CreateMap<MedicineDose, MedicineDoseViewModel>().ReverseMap();
            CreateMap<PatientFile, PatientFileViewModel>().ReverseMap();
            CreateMap<MP_CosmeticProcedureType, MP_CosmeticProcedureTypeViewModel>().ReverseMap();
            CreateMap<MP_FollowUpInfertilityTechnique, MP_FollowUpInfertilityTechniqueViewModel>().ReverseMap();
            CreateMap<MP_FollowUpInfertilityOperation, MP_FollowUpInfertilityOperationViewModel>().ReverseMap();
            CreateMap<MP_FollowUpInfertilityTransferType, MP_FollowUpInfertilityTransferTypeViewModel>().ReverseMap();

            // Items are added one by one by the service, so the prescription's own map leaves
            // them out; the medicine's and dose's names are read only.
            CreateMap<Prescription, PrescriptionViewModel>();
            // Without this Ignore, mapping a model onto a tracked prescription would also
            // overwrite its PrescriptionItem collection.
            CreateMap<PrescriptionViewModel, Prescription>().ForMember(d => d.PrescriptionItem, o => o.Ignore());
            CreateMap<PrescriptionItem, PrescriptionItemViewModel>();
            CreateMap<PrescriptionItemViewModel, PrescriptionItem>();

            // Each sheet maps both ways. The antenatal, infertility follow-up and infertility
            // sheet headers use PageModel types, and the rest use ViewModel types.
            CreateMap<MP_AntenatalCare, MP_AntenatalCarePageModel>().ReverseMap();
            CreateMap<MP_AntenatalCareVisit, MP_AntenatalCareVisitViewModel>().ReverseMap();
            CreateMap<MP_DietHistory, MP_DietHistoryViewModel>().ReverseMap();
            CreateMap<MP_DietHistoryFollowup, MP_DietHistoryFollowupViewModel>().ReverseMap();
            CreateMap<MP_FollowUpInfertility, MP_FollowUpInfertilityPageModel>().ReverseMap();
            // Technique ids are stored joined by commas: [2, 5] is "2,5".
            CreateMap<MP_FollowUpInfertilityVisit, MP_FollowUpInfertilityVisitViewModel>()
                .ForMember(d => d.TechniqueIds, o => o.MapFrom(s => string.IsNullOrEmpty(s.TechniqueIds) ? null : s.TechniqueIds.Split(',', StringSplitOptions.None).Select(int.Parse).ToList()));
            CreateMap<MP_FollowUpInfertilityVisitViewModel, MP_FollowUpInfertilityVisit>()
                .ForMember(d => d.TechniqueIds, o => o.MapFrom(s => s.TechniqueIds == null ? null : string.Join(",", s.TechniqueIds)));
            CreateMap<MP_InfertilitySheet, MP_InfertilitySheetPageModel>().ReverseMap();
            CreateMap<MP_InfertilitySheetFolliculometry, MP_InfertilitySheetFolliculometryViewModel>().ReverseMap();
            // The cosmetic follow-up view model is named CosmeticProcedureFollowupViewModel,
            // without the MP_ prefix the entity has.
            CreateMap<MP_CosmeticProcedureFollowup, CosmeticProcedureFollowupViewModel>().ReverseMap();
            CreateMap<MP_Laser, MP_LaserViewModel>().ReverseMap();
        }
    }
}
