/*
 * Checks third-party backups for integrity. The injected IPrepareIntegrityCheck supplies each
 * backup with its blob container SAS URI, backups never synchronized are skipped, and the rest are
 * checked concurrently by CustomBackupStorage. Each check is bracketed by a started and a finished
 * notification published through the scope factory, and the finished one carries the result.
 */
using static Lordatec.CloudDrive.Agent.Service.Integrity.RunIntegrityCheck;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;

public sealed class CheckBackups : ICheckCustomBackups
{
   private readonly IPrepareIntegrityCheck _client;
   private readonly CustomBackupStorage _storage;
   private readonly IServiceScopeFactory _scopes;

   public CheckBackups(IPrepareIntegrityCheck client, CustomBackupStorage storage, IServiceScopeFactory scopes)
   {
      _client = client;
      _storage = storage;
      _scopes = scopes;
   }

   public async Task CheckAllBackups(CancellationToken ct)
   {
      var backups = await _client.PrepareIntegrityCheck(ct);
      // Task.WhenAll waits for every check; if any throws, the first exception surfaces here once
      // all have finished.
      await Task.WhenAll(backups
         .Where(c => c.Backup.LastSynchronizedAt != null)
         .Select(c => PerformCheck(c.Backup, c.BlobContainerSasUri, ct)));
   }

   private async Task PerformCheck(CustomBackupInfo backup, Uri sasUri, CancellationToken ct)
   {
      bool isCorrupted = false;
      try
      {
         await _scopes.PublishAsync(new CustomBackupCheckStartedNotification(backup.Uid), ct);

         // A null SAS URI counts as corrupted without calling storage.
         if( sasUri == null || !await _storage.CheckBackup(backup, sasUri, ct) )
            isCorrupted = true;
      }
      catch( CustomBackupException )
      {
      }
      finally
      {
         // Runs even when the check throws, so a finished notification follows every started one;
         // a thrown CustomBackupException leaves isCorrupted false.
         await _scopes.PublishAsync(new CustomBackupCheckFinishedNotification(backup.Uid, isCorrupted), ct);
      }
   }

   public interface IPrepareIntegrityCheck
   {
      Task<(CustomBackupInfo Backup, Uri BlobContainerSasUri)[]> PrepareIntegrityCheck(CancellationToken ct);
   }
}
