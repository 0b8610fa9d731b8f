using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

/// <summary>
/// Tracks restores per backup UID, publishes their status notifications and coordinates
/// cancellation with shutdown. All list access goes through _syncRoot.
/// </summary>
public sealed class RestoreControl : IDisposable
{
    private readonly IServiceScopeFactory _scopes;
    private readonly ILogger _logger;
    private readonly List<RunningRestore> _runningRestores;
    private readonly object _syncRoot;
    /// <summary>
    /// Master token that StopAll cancels; every restore is linked to it, and it is replaced once
    /// StopAll is done.
    /// </summary>
    private CancellationTokenSource _cts;

    public RestoreControl(IServiceScopeFactory scopes, ILogger<RestoreControl> logger)
    {
        _scopes = scopes;
        _logger = logger;
        _runningRestores = [];
        _syncRoot = new object();

        _cts = new();
    }

    /// <summary>
    /// Starts tracking a restore; an earlier entry for the same backup must already be finished or
    /// RemoveIfFinished throws.
    /// </summary>
    public async Task<(DateTime, CancellationToken)> Start(CustomBackupInfo backup, string targetPath)
    {
        RunningRestore restore;

        lock (_syncRoot)
        {
            // remove stopped restores (which would make the following step not work)
            if (TryGetRunningRestore(backup.Uid, out restore))
            {
                RemoveIfFinished(restore);
            }

            // Linked to the current master token so StopAll also cancels this restore.
            restore = new(backup, targetPath, _cts.Token);
            _runningRestores.Add(restore);
        }

        _logger.InfoFormat("Restore of custom backup '{0}' with UID '{1}' is starting...", backup.Name, backup.Uid);

        await _scopes.PublishAsync(restore.GetStatusNotification());

        // The caller gets the restore's own token, which Cancel or StopAll trigger.
        return (restore.StartedAt, restore.Cancellation.Token);
    }

    /// <summary>
    /// Throws if no restore for this backup is tracked; Finish is ignored if it was already
    /// finished or canceled.
    /// </summary>
    public async Task Finish(Guid backupUid, bool hasError, string reportFilePath, CancellationToken ct)
    {
        Check.State(TryGetRunningRestore(backupUid, out var restore), "Restore of the custom backup is not running");

        restore.Finish(hasError, reportFilePath);

        _logger.InfoFormat("Restore of custom backup '{0}' with UID '{1}' has finished.", restore.Backup.Name, backupUid);

        await _scopes.PublishAsync(restore.GetStatusNotification(), ct);
    }

    /// <summary>
    /// Removes a finished restore and announces it as completed; throws if the restore is still
    /// running.
    /// </summary>
    public async Task Complete(Guid backupUid, CancellationToken ct)
    {
        Check.State(TryGetRunningRestore(backupUid, out var restore), "Restore of the custom backup is not running");

        RemoveIfFinished(restore);

        await _scopes.PublishAsync(restore.GetCompletedOrCanceledNotification(), ct);
    }

    /// <summary>
    /// Marks a running restore operation as stopped and notifies subscribers; does nothing otherwise.
    /// </summary>
    /// <param name="backupUid">Unique identifier of the backup instance.</param>
    public async Task Cancel(Guid backupUid)
    {
        if (!TryGetRunningRestore(backupUid, out var restore))
        {
            return;
        }

        // The state is marked canceled before the token is signalled, so progress updates arriving
        // meanwhile are dropped.
        restore.Cancel();

        _logger.InfoFormat("Restore of custom backup '{0}' with UID '{1}' was canceled.", restore.Backup.Name, backupUid);

        await restore.Cancellation.CancelAsync();
        await _scopes.PublishAsync(restore.GetStatusNotification()); // inform that the task was canceled

        // Releases anyone waiting on this restore's completion, including StopAll.
        restore.Completion.TrySetResult(true); // let StopAll() return

        await restore.Completion.Task; // await until RestoreFromCustomBackup finished

        // here we might be run concurrently to StopAll(); and StopAll() removes all restores and cancels 
        // their Completion TaskCompletionSource; now when we continue here because we awaited above,
        // the restore object might already have been removed by StopAll() (e.g.)
        // hence we cannot use check state on the restore object to check whether the restore was removed...

        RemoveRestore(backupUid); // has no effect if already done somewhere else...

        await _scopes.PublishAsync(restore.GetCompletedOrCanceledNotification());
    }

    /// <summary>
    /// Ignores unknown, finished or canceled restores and progress that does not move forward.
    /// Publishing does not wait.
    /// </summary>
    public void Advance(Guid backupUid, double progress, CancellationToken ct)
    {
        // check for finished / stopped...
        if (!TryGetRunningRestore(backupUid, out var restore) || !restore.IsRunning || restore.Progress >= progress)
        {
            return;
        }

        restore.Advance(progress);
        _scopes.PublishNoWait(restore.GetStatusNotification(), ct);
    }

    public CustomRestoreStatus[] GetStatusOfAllRunning()
    {
        lock (_syncRoot)
        {
            return _runningRestores.Select(r => r.GetStatus()).ToArray();
        }
    }

    /// <summary>
    /// Returns false while the restore is still running; true when it was removed or was not
    /// tracked at all.
    /// </summary>
    public async Task<bool> TryCompleteRestore(Guid backupUid)
    {
        RunningRestore restore;

        lock (_syncRoot)
        {
            restore = _runningRestores.FirstOrDefault(b => b.Backup.Uid == backupUid);
            if (restore is null)
            {
                return true; // nothing to do
            }

            if (restore.IsRunning)
            {
                return false; // work in progress!
            }

            // The restore is known not to be running here, but a canceled and unfinished one still
            // makes this check throw.
            RemoveIfFinished(restore);
        }

        await _scopes.PublishAsync(restore.GetCompletedOrCanceledNotification());

        return true;
    }

    /// <summary>
    /// Cancels all restores, releases their completions, waits for all of them, then clears the
    /// list and creates a new master token so new restores can start.
    /// </summary>
    public async Task StopAll()
    {
        List<RunningRestore> stoppedRestores;

        lock (_syncRoot)
        {
            // cancel all restore processes
            _cts.Cancel();

            // and get a copy to wait for...
            stoppedRestores = [.._runningRestores];
        }

        // let restore operations properly complete as far as possible before we can start...
        // so first signal that the restore tasks can complete
        foreach (var stopped in stoppedRestores)
        {
            stopped.Completion.TrySetResult(true);
            await _scopes.PublishAsync(stopped.GetStatusNotification());
        }

        // and then wait until all restore tasks have completed
        await Task.WhenAll(stoppedRestores.Select(stopped => stopped.Completion.Task));

        // The list is cleared by whole, which also drops restores started while waiting.
        lock (_syncRoot)
        {
            _runningRestores.ForEach(b => b.Dispose());
            _runningRestores.Clear();

            // new restores can be started...
            _cts.Dispose();
            _cts = new();
        }
    }

    public void Dispose()
    {
        lock (_syncRoot)
        {
            _runningRestores.ForEach(r => r.Dispose());
            _runningRestores.Clear();

            _cts.Dispose();
        }
    }

    /// <summary>
    /// Throws if the restore has not finished, even when it was canceled.
    /// </summary>
    private void RemoveIfFinished(RunningRestore restore)
    {
        Check.State(restore.IsFinished, "Restore of the custom backup is still running");

        RemoveRestore(restore);

        _logger.InfoFormat("Restore of custom backup '{0}' with UID '{1}' has completed.", restore.Backup.Name, restore.Backup.Uid);
    }

    private bool TryGetRunningRestore(Guid backupUid, [NotNullWhen(true)] out RunningRestore? restore)
    {
        lock (_syncRoot)
        {
            restore = _runningRestores.FirstOrDefault(b => b.Backup.Uid == backupUid);
            return restore is not null;
        }
    }

    /// <summary>
    /// Looks the restore up again by UID because another path may already have removed it; then it
    /// does nothing.
    /// </summary>
    private void RemoveRestore(Guid uid)
    {
        lock (_syncRoot)
        {
            if (TryGetRunningRestore(uid, out RunningRestore? restore))
            {
                RemoveRestore(restore);
            }
        }
    }

    private void RemoveRestore(RunningRestore restore)
    {
        _runningRestores.Remove(restore);

        // in case StopAll() was interrupted because of an exception, we finally remove the running restore
        // but the backup restore is still blocked and needs to be let go
        if (restore.Cancellation.IsCancellationRequested)
        {
            restore.Completion.TrySetResult(true);
        }

        restore.Dispose();
    }

    private sealed class RunningRestore : IDisposable
    {
        private bool _hasError;
        private string? _reportFilePath;
        private readonly string _targetPath;

        /// <summary>
        /// StartedAt uses SystemTime so tests can control the clock.
        /// </summary>
        public RunningRestore(CustomBackupInfo backup, string targetPath, CancellationToken master)
        {
            _targetPath = targetPath;

            Backup = backup;
            StartedAt = SystemTime.Now();

            Cancellation = CancellationTokenSource.CreateLinkedTokenSource(master);
            // Completion is set from Cancel, StopAll or RemoveRestore, never by the restore itself
            // here.
            Completion = new(false);
        }

        public CustomBackupInfo Backup { get; }
        public DateTime StartedAt { get; }
        public double Progress { get; private set; }

        public bool IsFinished { get; private set; }
        private bool IsCanceled => Cancellation.IsCancellationRequested;
        /// <summary>
        /// A restore stops running once finished or once its token is canceled, including through
        /// the master token.
        /// </summary>
        public bool IsRunning => !IsFinished && !IsCanceled;
        public CancellationTokenSource Cancellation { get; }
        public TaskCompletionSource<bool> Completion { get; }

        /// <summary>
        /// Progress and finish changes are ignored once the restore is no longer running.
        /// </summary>
        public void Advance(double progress)
        {
            if (!IsRunning)
            {
                return;
            }

            Progress = progress;
        }

        public void Finish(bool hasError, string reportFilePath)
        {
            if (!IsRunning)
            {
                return;
            }

            IsFinished = true;
            _hasError = hasError;
            _reportFilePath = reportFilePath;
        }

        public void Cancel()
        {
            if (IsCanceled)
            {
                return;
            }

            Cancellation.Cancel();
        }

        public CustomRestoreStatus GetStatus()
        {
            return new()
            {
                BackupUid = Backup.Uid,
                Progress = IsRunning ? Progress : null,
                TargetPath = _targetPath,
                ReportFilePath = _reportFilePath,
                HasError = _hasError,
                IsFinished = IsFinished,
                IsCanceled = IsCanceled,
            };
        }

        public void Dispose()
        {
            Cancellation.Dispose();
        }

        public CustomRestoreStatusNotification GetStatusNotification()
        {
            return new CustomRestoreStatusNotification(Backup, GetStatus());
        }

        public CustomRestoreStatusNotification GetCompletedOrCanceledNotification()
        {
            return CustomRestoreStatusNotification.CompletedOrCanceled(Backup);
        }
    }
}
