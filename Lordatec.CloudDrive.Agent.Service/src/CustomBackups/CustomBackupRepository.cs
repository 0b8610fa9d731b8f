/*
 * Keeps one process-wide map from backup id to its initialized and corrupted flags. GetAllBackups
 * refills the map from the backup list, and MediatR notifications then patch it for finished
 * checks, synchronization failures and backup updates. Because the map is static, every scoped
 * instance reads and writes the same state, and each access locks on the dictionary itself.
 */
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using MediatR;
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

public sealed class CustomBackupRepository : INotificationHandler<CustomBackupCheckFinishedNotification>,
    INotificationHandler<SynchronizationFailedNotification>,
    INotificationHandler<CustomBackupUpdatedNotification>
{
    private static readonly Dictionary<Guid, (bool IsInitialized, bool IsCorrupted)> BackupStates = new();
    private readonly IGetCustomBackups _backups;
    private readonly ISetBackupCorrupted _client;

    public CustomBackupRepository(IGetCustomBackups backups, ISetBackupCorrupted client)
    {
        _backups = backups;
        _client = client;
    }

    public async Task<CustomBackupInfo[]> GetAllBackups(CancellationToken ct)
    {
        var backups = await _backups.GetBackupsAsync(ct);
        
        UpdateAllStates(backups);

        return backups;
    }
    /// <summary>
    /// Returns true when any known backup is uninitialized or corrupted, and false when no backups
    /// have been loaded yet.
    /// </summary>
    public bool AnyBackupCorruptedOrUninitialized()
    {
        lock (BackupStates)
            return BackupStates.Values.Any(state => !state.IsInitialized || state.IsCorrupted);
    }

    public async Task Handle(CustomBackupCheckFinishedNotification notification, CancellationToken ct)
    {
        var backupUid = notification.BackupUid;
        
        // The corrupted flag is sent through the client first, so if that call throws, the local
        // flag stays unchanged.
        await _client.SetBackupCorrupted(backupUid, notification.IsCorrupted, ct);

        // Reading the indexer requires the id to be in the map already, from GetAllBackups or an
        // update notification; the with expression keeps IsInitialized.
        lock (BackupStates)
            BackupStates[backupUid] = BackupStates[backupUid] with { IsCorrupted = notification.IsCorrupted };
    }

    public Task Handle(SynchronizationFailedNotification notification, CancellationToken ct)
    {
        var backupUid = notification.Failure.BackupUid;
        // A failure whose errors hold no BackupCorruptedError sets IsCorrupted to false, so a
        // backup flagged corrupted is cleared by such a failure.
        var hasCorruptionError = notification.Failure.Errors.Any(e => e is BackupCorruptedError);

        lock (BackupStates)
            BackupStates[backupUid] = BackupStates[backupUid] with { IsCorrupted = hasCorruptionError };

        return Task.CompletedTask;
    }


    public Task Handle(CustomBackupUpdatedNotification notification, CancellationToken ct)
    {
        var backup = notification.Backup;

        lock (BackupStates)
            BackupStates[backup.Uid] = new (backup.IsInitialized, backup.IsCorrupted);

        return Task.CompletedTask;
    }

    private static void UpdateAllStates(CustomBackupInfo[] backups)
    {
        lock (BackupStates)
        {
            // Clearing first drops ids that the latest list no longer returns.
            BackupStates.Clear();
            
            foreach (var backup in backups)
                BackupStates[backup.Uid] = (backup.IsInitialized, backup.IsCorrupted);
        }
    }

    public interface IGetCustomBackups
    {
        Task<CustomBackupInfo[]> GetBackupsAsync(CancellationToken ct);
    }

    public interface ISetBackupCorrupted
    {
        Task<CustomBackupInfo> SetBackupCorrupted(Guid backupUid, bool isCorrupted, CancellationToken ct);
    }
}
