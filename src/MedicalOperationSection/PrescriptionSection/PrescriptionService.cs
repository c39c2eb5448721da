/*
 * Stores and updates a clinic's prescriptions and their items, and filters each query by clinic
 * id. Reads load each item with its medicine and dose. Insert, edit and delete each open a
 * database transaction, save once and then commit. On any exception they log it and return null or
 * false instead of throwing. Edit matches the stored items against the incoming list by item id.
 */
using Chronicle.Services;
using DoctorModel.MedicalOperationSection.PrescriptionSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.PrescriptionSection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace DoctorService.MedicalOperationSection.PrescriptionSection
{
  public class PrescriptionService : BaseBusinessService<Prescription, PrescriptionViewModel>, IPrescriptionService
  {
    public PrescriptionService(HealthyPlusContext db, IExternalApiLoggingService externalLogService, AutoMapper.IMapper mapper, IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor) : base(db, externalLogService, mapper, errorLogger, httpContextAccessor)
    {

    }

    /// <summary>
    /// GetAll always throws, so callers must use GetPatientPrescriptions, which narrows by
    /// operation, patient and clinic.
    /// </summary>
    public override Task<List<PrescriptionViewModel>?> GetAll(int clinicId, string clinicUserId)
    {
      throw new Exception("you're not allowed to call this function");
    }

    public async Task<List<PrescriptionViewModel>?> GetPatientPrescriptions(int medicalOperationId, int patientId, int clinicId, string doctorUserId)
    {
      try
      {
        // The patient check goes through the MedicalOperation navigation, so a prescription is
        // returned only if its operation belongs to that patient. PrescriptionItem is included
        // twice because each ThenInclude branch needs its own Include to load both Medicine and
        // MedicineDose.
        var prescriptions = await db.Prescriptions.Where(p => p.MedicalOperationId == medicalOperationId && p.ClinicId == clinicId && p.MedicalOperation.PatientId == patientId).Include(p => p.PrescriptionItem).ThenInclude(i => i.Medicine).Include(p => p.PrescriptionItem).ThenInclude(i => i.MedicineDose).ToListAsync();
        return Mapper.Map<List<PrescriptionViewModel>>(prescriptions);
      }
      catch (Exception e)
      {
        // Returning null rather than an empty list lets callers tell a failure from a search with
        // no results.
        await LogError(e, new { medicalOperationId, patientId });
        return null;
      }
    }
    public override async Task<PrescriptionViewModel?> Insert(PrescriptionViewModel model, int clinicId, string doctorUserId)
    {
      var transaction = db.Database.BeginTransaction();
      try
      {
        var prescription = Mapper.Map<Prescription>(model);
        prescription = await Set4C(prescription, clinicId, doctorUserId);
        // Each item gets the clinic, creation time and doctor. Linking it to the new prescription
        // lets Entity Framework fill in the foreign key on save, since the prescription has no id
        // yet.
        foreach (var item in model.PrescriptionItem)
        {
          var mappedEntity = Mapper.Map<PrescriptionItem>(item);
          mappedEntity.ClinicId = clinicId;
          mappedEntity.CreatedDate = DateTime.UtcNow;
          mappedEntity.CreatedId = doctorUserId;
          mappedEntity.Prescription = prescription;
          prescription.PrescriptionItem.Add(mappedEntity);
        }
        // One SaveChanges call inserts the prescription and all its items together.
        await db.Prescriptions.AddAsync(prescription);
        await db.SaveChangesAsync();
        await transaction.CommitAsync();
        return Mapper.Map<PrescriptionViewModel>(prescription);
      }
      catch (Exception e)
      {
        await LogError(e, model);
        return null;
      }
      finally
      {
        transaction?.Dispose();
      }
    }
    public override async Task<PrescriptionViewModel?> Edit(PrescriptionViewModel model, int clinicId, string doctorUserId)
    {
      var transaction = db.Database.BeginTransaction();
      try
      {
        // The items are loaded and tracked so that the changes below apply to them. A prescription
        // from another clinic counts as not found, and the catch turns that into a null result.
        var prescription = await db.Prescriptions.Include(p => p.PrescriptionItem).FirstOrDefaultAsync(p => p.PrescriptionId == model.PrescriptionId && p.ClinicId == clinicId) ?? throw new Exception("Prescription not found");
        Mapper.Map(model, prescription);
        prescription.ModifiedDate = DateTime.UtcNow;
        prescription.ModifiedId = doctorUserId;

        // This copy is taken before new items are added to the collection, so the lookups below
        // match only stored rows. For example, with stored ids 1, 2 and 3 and incoming ids 2, 3
        // and 0, item 1 is deleted, items 2 and 3 are updated in place, and the unmatched id 0 is
        // added as new.
        var oldItems = prescription.PrescriptionItem.ToList();
        var newItems = model.PrescriptionItem;

        var itemsToDelete = oldItems.Where(e => !newItems.Any(n => n.PrescriptionItemId == e.PrescriptionItemId)).ToList();
        db.PrescriptionItems.RemoveRange(itemsToDelete);

        foreach (var item in newItems)
        {
            var existingItem = oldItems.FirstOrDefault(e => e.PrescriptionItemId == item.PrescriptionItemId);
            if (existingItem != null)
            {
                Mapper.Map(item, existingItem);
                existingItem.ModifiedDate = DateTime.UtcNow;
                existingItem.ModifiedId = doctorUserId;
            }
            else
            {
                var mappedEntity = Mapper.Map<PrescriptionItem>(item);
                mappedEntity.ClinicId = clinicId;
                mappedEntity.CreatedDate = DateTime.UtcNow;
                mappedEntity.CreatedId = doctorUserId;
                mappedEntity.Prescription = prescription;
                prescription.PrescriptionItem.Add(mappedEntity);
            }
        }

        await db.SaveChangesAsync();
        await transaction.CommitAsync();
        return Mapper.Map<PrescriptionViewModel>(prescription);
      }
      catch (Exception e)
      {
        // Rolling back here discards the item deletions and updates if saving fails.
        await transaction.RollbackAsync();
        await LogError(e, model);
        return null;
      }
      finally
      {
        transaction?.Dispose();
      }
    }
    public override async Task<bool> Delete(int id, int clinicId, string doctorUserId)
    {
      var transaction = db.Database.BeginTransaction();
      try
      {
        var prescription =  await db.Prescriptions.Include(p => p.PrescriptionItem).FirstOrDefaultAsync(p => p.PrescriptionId == id && p.ClinicId == clinicId) ?? throw new Exception("Prescription not found");
        // The items are removed explicitly along with the parent, so both deletions go in the same
        // SaveChanges.
        db.PrescriptionItems.RemoveRange(prescription.PrescriptionItem);
        db.Prescriptions.Remove(prescription);
        await db.SaveChangesAsync();
        await transaction.CommitAsync();
        return true;
      }
      catch (Exception e)
      {
        await LogError(e, id);
        // Any failure, including a missing prescription, gives false.
        return false;
      }
      finally
      {
        transaction?.Dispose();
      }
    }
  }
}
