/*
 * Lookup service for cosmetic procedure types that adds nothing to the generic business service.
 * The interface declares no members beyond its base, and the class only passes its database
 * context, mapper, logging and HTTP context dependencies to the base constructor.
 */
using DoctorModel.MedicalOperationSection.CosmeticSection.Lookup;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection.Lookup;
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Interface;
using HealthyPlusModel.MedicalOperationSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace DoctorService.MedicalOperationSection.CosmeticSection
{
    /// <summary>
    /// Gives the type service its own contract while every member still comes from the generic
    /// interface.
    /// </summary>
    public interface IMP_CosmeticProcedureTypeService : IBaseBusinessService<MP_CosmeticProcedureType, MP_CosmeticProcedureTypeViewModel>
    {
    }

    public class MP_CosmeticProcedureTypeService : BaseBusinessService<MP_CosmeticProcedureType, MP_CosmeticProcedureTypeViewModel>, IMP_CosmeticProcedureTypeService
    {
        public MP_CosmeticProcedureTypeService(
            HealthyPlusContext db,
            IExternalApiLoggingService externalLogService,
            IMapper mapper,
            IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor) :
            base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
        {
        }
    }
}
