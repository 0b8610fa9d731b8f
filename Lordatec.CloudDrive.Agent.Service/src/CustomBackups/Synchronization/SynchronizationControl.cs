/*
 * Tracks the running third-party backup synchronizations, one entry per backup UID, and reports
 * their results to the rest of the service through scoped requests and notifications.
 * StartSynchronization refuses a backup that is already running or whose restore cannot be
 * completed. Otherwise it clears the backup's stored failure through StartRequest and sends
 * SynchronizeBackup.Request without awaiting it, keeping the task in _runningSynchronizations. The
 * Notify methods report progress and the end of a run; the completion, cancellation and failure
 * paths remove the entry, and failures are persisted through FailureRequest. All list access
 * happens under _syncRoot, and CancelAll replaces _cts so that every run linked to the old token
 * is canceled.
 */
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Common.UnitOfWork;
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

public class SynchronizationControl(IServiceScopeFactory scopes, RestoreControl restoreControl, ILogger<SynchronizationControl> logger) : IDisposable
{
    /// <summary>
    /// One tracked run: the SynchronizeBackup task still in flight, the linked token source that
    /// cancels it, and the progress last stored. BackupUid can change because NotifyReinitialized
    /// moves a run to the backup's new UID.
    /// </summary>
    public sealed class RunningSynchronization : IDisposable
    {
        /// <summary>
        /// Owned by this entry and released in Dispose, which the Notify methods call only after
        /// the entry has left the list.
        /// </summary>
        private readonly CancellationTokenSource _cancellation;
        private readonly Task _synchronizeTask;

        public RunningSynchronization(Guid backupUid, Task synchronizeTask, CancellationTokenSource cancellation)
        {
            _synchronizeTask = synchronizeTask;
            _cancellation = cancellation;
            BackupUid = backupUid;
            StartedAt = SystemTime.Now();
            Progress = SynchronizationProgress.Started;
        }

        public Guid BackupUid { get; private set; }
        public DateTime StartedAt { get; }
        public SynchronizationProgress? Progress { get; set; }

        public void UpdateBackupUid(Guid newBackupUid)
        {
            BackupUid = newBackupUid;
        }

        /// <summary>
        /// Swallows only cancellation, so awaiting many runs through Task.WhenAll is not ended by a
        /// canceled run; any other exception from the task still propagates.
        /// </summary>
        public async Task WaitForCompletion()
        {
            try
            {
                await _synchronizeTask;
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void Dispose()
        {
            _cancellation.Dispose();
        }
    }

    /// <summary>
    /// Sent before each run so that Handler deletes the backup's previous failure and publishes
    /// SynchronizationStartingNotification.
    /// </summary>
    public sealed class StartRequest : IRequest
    {
        /// <summary>
        /// The UID of the backup
        /// </summary>
        public required Guid BackupUid { get; init; }
    }

    public sealed class FailureRequest : IRequest
    {
        public required SynchronizationFailure Failure { get; init; }
    }

    /// <summary>
    /// Keeps the failure repository, keyed by the backup UID string, in step with the backup
    /// lifecycle. It upserts on failure and deletes on start, on deletion and on reinitialization,
    /// using the old UID. On unlinking it cancels every run before clearing all failures.
    /// </summary>
    public sealed class Handler(SynchronizationControl control, IRepository<SynchronizationFailure> failures, IPublisher publisher) : IRequestHandler<StartRequest>, IRequestHandler<FailureRequest>, INotificationHandler<CustomBackupDeletedNotification>, INotificationHandler<CustomBackupReinitializedNotification>, INotificationHandler<UnlinkingFromLordatecIdNotification>, INotificationHandler<ServiceStoppingNotification>
    {
        public async Task Handle(StartRequest request, CancellationToken ct)
        {
            var backupUid = request.BackupUid;
            // Failures are stored under BackupUid.ToString(), which matches
            // SynchronizationFailure.Id, so this removes the failure left by the backup's last
            // run.
            await failures.DeleteAsync(backupUid.ToString());
            await publisher.Publish(new SynchronizationStartingNotification { BackupUid = backupUid }, ct);
        }

        public async Task Handle(FailureRequest request, CancellationToken ct)
        {
            var failure = request.Failure;
            // Upsert, because there is one document per backup: a new failure replaces the earlier
            // one.
            await failures.UpsertAsync(failure);
            await publisher.Publish(new SynchronizationFailedNotification { Failure = failure }, ct);
        }

        public async Task Handle(CustomBackupDeletedNotification notification, CancellationToken ct)
        {
            await failures.DeleteAsync(notification.BackupUid.ToString());
        }

        public async Task Handle(CustomBackupReinitializedNotification notification, CancellationToken ct)
        {
            await failures.DeleteAsync(notification.OldBackupUid.ToString());
        }

        public async Task Handle(UnlinkingFromLordatecIdNotification notification, CancellationToken ct)
        {
            // CancelAll returns only after the runs it saw have ended, so they are finished before
            // the failure store is emptied.
            await control.CancelAll();
            await failures.DeleteAllAsync(ct);
        }

        public async Task Handle(ServiceStoppingNotification notification, CancellationToken ct)
        {
            await control.OnServiceStopping();
        }
    }

    private readonly IServiceScopeFactory _scopes = scopes;
    private readonly RestoreControl _restoreControl = restoreControl;
    private readonly ILogger _logger = logger;
    private readonly List<RunningSynchronization> _runningSynchronizations = [];
    private readonly object _syncRoot = new();
    /// <summary>
    /// The service-wide source linked into every run; CancelAll cancels and replaces it, so runs
    /// started afterwards get a token that is not canceled.
    /// </summary>
    private CancellationTokenSource _cts = new();

    public async Task StartSynchronization(CustomBackupInfo backup, CancellationToken ct)
    {
        var backupUid = backup.Uid;
        // Duplicate starts are refused. The lock is released before the awaits, so the check is
        // repeated before the run is registered.
        lock (_syncRoot)
        {
            if (TryGetRunningSynchronization(backupUid, out var existingSynchronization))
            {
                _logger.WarnFormat("Synchronization of custom backup '{0}' with UID '{1}' cannot start because it is already running", backup.Name, backupUid);
                return;
            }
        }

        // False means a restore of this backup is still running; the method returns without
        // starting or retrying.
        if (!await _restoreControl.TryCompleteRestore(backup.Uid))
        {
            _logger.WarnFormat("Synchronization of custom backup '{0}' with UID '{1}' cannot start because its restore is currently running", backup.Name, backupUid);
            return;
        }

        // Awaited before the run is registered, so the old failure is already deleted and
        // SynchronizationStartingNotification already published when the run task begins.
        await _scopes.SendAsync(new StartRequest
        {
            BackupUid = backupUid
        }, ct);

        lock (_syncRoot)
        {
            if (TryGetRunningSynchronization(backupUid, out _))
            {
                _logger.WarnFormat("Synchronization of custom backup '{0}' with UID '{1}' cannot start because it is already running", backup.Name, backupUid);
                return;
            }
            // The run stops when either the caller's token or the current _cts is canceled.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, _cts.Token);
            // The task is not awaited here; it is kept in RunningSynchronization so that CancelAll
            // and OnServiceStopping can await it later.
            var synchronizeTask = _scopes.SendAsync(new SynchronizeBackup.Request(backup), cts.Token);
            var synchronization = new RunningSynchronization(backup.Uid, synchronizeTask, cts);
            _runningSynchronizations.Add(synchronization);
            _logger.InfoFormat("Synchronization of custom backup '{0}' with UID '{1}' is starting...", backup.Name, backupUid);
        }
    }

    /// <summary>
    /// After the start notice it publishes the signed gap between the local total size and the size
    /// last stored in the cloud. For example, TotalSize 1200 against 1000 in the cloud gives
    /// BytesAdded 200, and 800 against 1000 gives -200; equal sizes publish nothing.
    /// </summary>
    public async Task NotifyStarted(CustomBackupInfo backup, long latestBackupSizeInCloud)
    {
        await _scopes.PublishAsync(new SynchronizationStartedNotification { Backup = backup }, CancellationToken.None);
        if (backup.TotalSize != latestBackupSizeInCloud)
            await _scopes.PublishAsync(new UploadCacheChangedNotification
            {
                BytesAdded = backup.TotalSize - latestBackupSizeInCloud
            }, CancellationToken.None);
    }

    /// <summary>
    /// Removes the entry first and disposes it in finally, so its token source is released even
    /// when publishing throws.
    /// </summary>
    public async Task NotifyCompleted(CustomBackupInfo backup, long latestBackupSizeInCloud)
    {
        _logger.InfoFormat("Synchronization of custom backup '{0}' with UID '{1}' has completed.", backup.Name, backup.Uid);

        var synchronization = RemoveSynchronization(backup.Uid);
        try
        {
            await _scopes.PublishAsync(new SynchronizationCompletedNotification
            {
                FinalBackup = backup
            }, CancellationToken.None);

            if (backup.TotalSize != latestBackupSizeInCloud)
                await _scopes.PublishAsync(new UploadCacheChangedNotification
                {
                    BytesAdded = backup.TotalSize - latestBackupSizeInCloud
                }, CancellationToken.None);
        }
        finally
        {
            synchronization?.Dispose();
        } 
    }

    /// <summary>
    /// Publishes progress null, the same value GetProgressState returns once the entry is gone,
    /// rather than a completion notification.
    /// </summary>
    public async Task NotifyCanceled(CustomBackupInfo backup, long latestBackupSizeInCloud)
    {
        var synchronization = RemoveSynchronization(backup.Uid);
        try
        {
            _logger.InfoFormat("Synchronization of custom backup '{0}' with UID '{1}' was canceled.", backup.Name, backup.Uid);

            await _scopes.PublishAsync(new SynchronizationProgressNotification(backup.Uid, null), CancellationToken.None);

            if (backup.TotalSize != latestBackupSizeInCloud)
                await _scopes.PublishAsync(new UploadCacheChangedNotification
                {
                    BytesAdded = backup.TotalSize - latestBackupSizeInCloud
                }, CancellationToken.None);
        }
        finally
        {
            synchronization?.Dispose();
        }
    }

    /// <summary>
    /// Overload resolution uses the static type of the exception. A CustomBackupException supplies
    /// its own errors and an HttpRequestException becomes an HttpError with its status code. A
    /// value typed as Exception reaches the UnknownError overload, even when it is an
    /// HttpRequestException.
    /// </summary>
    public async Task NotifyFailed(CustomBackupInfo backup, long latestBackupSizeInCloud, CustomBackupException ex)
    {
        _logger.WarnFormat(ex, "Synchronization of custom backup '{0}' with UID '{1}' failed with exception.", backup.Name, backup.Uid);
        await NotifyFailedIntern(backup, latestBackupSizeInCloud, ex.GetErrors(backup));
    }

    public async Task NotifyFailed(CustomBackupInfo backup, long latestBackupSizeInCloud, HttpRequestException ex)
    {
        _logger.WarnFormat(ex, "Synchronization of custom backup '{0}' with UID '{1}' failed with exception.", backup.Name, backup.Uid);
        await NotifyFailedIntern(backup, latestBackupSizeInCloud, new HttpError(backup, ex));
    }

    public async Task NotifyFailed(CustomBackupInfo backup, long latestBackupSizeInCloud, Exception ex)
    {
        _logger.WarnFormat(ex, "Synchronization of custom backup '{0}' with UID '{1}' failed with exception.", backup.Name, backup.Uid);
        await NotifyFailedIntern(backup, latestBackupSizeInCloud, new UnknownError(backup, ex));
    }

    /// <summary>
    /// The failure is recorded first, so the run has already left the list when
    /// QuotaReachedNotification is published.
    /// </summary>
    public async Task NotifyQuotaReached(CustomBackupInfo backup, long latestBackupSizeInCloud, long quotaSizeBytes, long bytesUsed)
    {
        _logger.WarnFormat("Synchronization of custom backup '{0}' with UID '{1}' failed because of insufficient quota. Consumed {2} bytes of {3} bytes", backup.Name, backup.Uid, bytesUsed, quotaSizeBytes);
        await NotifyFailedIntern(backup, latestBackupSizeInCloud, new QuotaReachedError(backup, quotaSizeBytes, bytesUsed));
        await _scopes.PublishAsync(new QuotaReachedNotification(quotaSizeBytes, bytesUsed), CancellationToken.None);
    }

    /// <summary>
    /// Moves a running entry from the old UID to the new one, so later Notify calls and progress
    /// lookups with the new backup.Uid still find it. If nothing is running under the old UID, it
    /// does nothing.
    /// </summary>
    public void NotifyReinitialized(Guid oldBackupId, CustomBackupInfo backup)
    {
        lock (_syncRoot)
        {
            if (TryGetRunningSynchronization(oldBackupId, out var existingSynchronization))
                existingSynchronization.UpdateBackupUid(backup.Uid);
        }
    }

    /// <summary>
    /// The stored failure keeps the run's StartedAt and a new FailedAt.
    /// SynchronizationFailure.Create rejects an error list that is empty, holds only
    /// SynchronizationMissedError items, or holds errors of another backup.
    /// </summary>
    private async Task NotifyFailedIntern(CustomBackupInfo backup, long latestBackupSizeInCloud, params CustomBackupError[] errors)
    {
        var synchronization = RemoveSynchronization(backup.Uid);
        try
        {
            var failure = SynchronizationFailure.Create(backup.Uid, synchronization.StartedAt, errors);
            await _scopes.SendAsync(new FailureRequest { Failure = failure }, CancellationToken.None);

            if (backup.TotalSize != latestBackupSizeInCloud)
                await _scopes.PublishAsync(new UploadCacheChangedNotification
                {
                    BytesAdded = backup.TotalSize - latestBackupSizeInCloud
                }, CancellationToken.None);
        }
        finally
        {
            synchronization?.Dispose();
        }
    }

    /// <summary>
    /// Every caller holds _syncRoot. The list is searched linearly and the first entry with the UID
    /// is returned.
    /// </summary>
    private bool TryGetRunningSynchronization(Guid uid, [NotNullWhen(true)] out RunningSynchronization? synchronization)
    {
        synchronization = _runningSynchronizations.FirstOrDefault(b => b.BackupUid == uid);
        return synchronization != null;
    }

    /// <summary>
    /// Check.State is given a message for when the UID has no entry. The entry is returned so that
    /// callers can read StartedAt and dispose it after leaving the lock.
    /// </summary>
    private RunningSynchronization RemoveSynchronization(Guid uid)
    {
        lock (_syncRoot)
        {
            Check.State(TryGetRunningSynchronization(uid, out var synchronization), "Synchronization to remove was not found");
            _runningSynchronizations.Remove(synchronization);
            return synchronization;
        }
    }

    public void NotifyProgress(Guid backupUid, SynchronizationProgress progress)
    {
        lock (_syncRoot)
        {
            if (!TryGetRunningSynchronization(backupUid, out var synchronization)) return;
            // Updates are dropped for unknown UIDs and once the stored progress is null or
            // Canceled, so a late report cannot overwrite those states.
            if (synchronization.Progress == null || synchronization.Progress.Value.Stage == SynchronizationStage.Canceled) return;
            synchronization.Progress = progress;
        }

        // Published outside the lock, and the call is not awaited, so the reporting code does not
        // wait on listeners.
        _scopes.PublishNoWait(new SynchronizationProgressNotification(backupUid, progress), CancellationToken.None);
    }

    public SynchronizationProgress? GetProgressState(Guid backupUid)
    {
        lock (_syncRoot)
        {
            return TryGetRunningSynchronization(backupUid, out var synchronization)
                ? synchronization.Progress
                : null;
        }
    }

    /// <summary>
    /// Cancels all running synchronizations
    /// </summary>
    public virtual async Task<RunningSynchronization[]> CancelAll()
    {
        // Listeners receive Canceled progress for each entry in this snapshot before the token is
        // actually canceled; the same snapshot is returned.
        var synchronizations = GetAllSynchronizations();
        foreach (var backupUid in synchronizations.Select(s => s.BackupUid))
            await _scopes.PublishAsync(new SynchronizationProgressNotification(backupUid, SynchronizationProgress.Canceled), CancellationToken.None);

        lock (_syncRoot)
        {
            // Cancel, dispose and replace all happen under the lock. StartSynchronization links to
            // _cts inside the same lock, so it never links to a disposed source.
            _cts.Cancel();
            _cts.Dispose();
            _cts = new CancellationTokenSource();
        }

        // Takes a new snapshot, which also covers runs registered after the first one.
        await WaitForRunningSynchronizations();
        return synchronizations;
    }

    /// <summary>
    /// Waits for all running synchronizations to finish
    /// </summary>
    public virtual async Task OnServiceStopping()
    {
        // Unlike CancelAll, it does not cancel _cts, so it returns only after each run registered
        // at this moment has ended by itself.
        await WaitForRunningSynchronizations();
    }



    /// <summary>
    /// Disposes only the service-wide source; each run's linked source is disposed when its entry
    /// is removed.
    /// </summary>
    public void Dispose()
    {
        _cts.Dispose();
    }

    private async Task WaitForRunningSynchronizations()
    {
        await Task.WhenAll(GetAllSynchronizations().Select(s => s.WaitForCompletion()));
    }

    // Because of the await in CancelAll we need a snapshot
    private RunningSynchronization[] GetAllSynchronizations()
    {
        lock (_syncRoot)
        {
            return _runningSynchronizations.ToArray();
        }
    }
}
