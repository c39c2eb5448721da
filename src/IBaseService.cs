namespace DoctorService
{
    /// <summary>
    /// Marks the doctor-side services that stand on BaseService.
    /// </summary>
    public interface IBaseService
    {
    }
}
