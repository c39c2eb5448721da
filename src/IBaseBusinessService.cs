/*
 * A generic create, read, update and delete contract in which every call carries a clinic id, and
 * every call except NextCode also carries a doctor user id. T2 is the model exchanged; T1 appears
 * in no member.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DoctorService
{
    public interface IBaseBusinessService<T1, T2>
    {
        Task<int> NextCode(int clinicId);
        Task<List<T2>> GetAll(int clinicId, string doctorUserId);
        Task<T2> GetById(int id, int clinicId, string doctorUserId);
        Task<T2> Insert(T2 model, int clinicId, string doctorUserId);
        Task<T2> Edit(T2 model, int clinicId, string doctorUserId);
        Task<bool> Delete(int id, int clinicId, string doctorUserId);
    }
}
