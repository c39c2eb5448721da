/*
 * Gives MedicineDose entities, paired with MedicineDoseViewModel, the shared behaviour of
 * BaseBusinessService. It adds no members of its own and only passes the context, loggers, mapper
 * and HTTP context accessor to the base.
 */
using AutoMapper;
using Chronicle.Services;
using HealthyPlusCommonHelper;
using Microsoft.AspNetCore.Http;
using HealthyPlusModel;
using DoctorModel.MedicineSection;
using HealthyPlusModel.MedicineSection;

namespace DoctorService.MedicineSection
{
    public class MedicineDoseService : BaseBusinessService<MedicineDose, MedicineDoseViewModel>, IMedicineDoseService
    {
        public MedicineDoseService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, IMapper mapper,
            IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger,
                httpContextAccessor)
        {
        }
    }
}
