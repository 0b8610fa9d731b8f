/*
 * Dashboard state for one custom backup: it wraps CustomBackupInfo and tracks synchronization,
 * last failure, restore and integrity-check state, and derives from them which actions are
 * enabled. Callers push updates through UpdateSynchronizationProgress, SetLastFailure,
 * SetRestoreStatus and the check callbacks, and each of these ends with NotifyChanges. Depending
 * on the initialization stage, the model builds a child model whose callbacks send requests
 * through the sender. UpdateInfo builds a new model from changed info and carries over the runtime
 * state.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.DataPathValidation;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Initialization;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore.CancelRestore;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;
using Lordatec.CloudDrive.Common;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Dialogs;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Lordatec.CloudDrive.Agent.Service.Dashboard;

public sealed class CustomBackupModel : DataModel
{
    public enum CustomBackupInitStage{ NotInitialized, NotCompleted, Initialized, }


    /// <summary>
    /// Splits a SynchronizationFailure's errors into the single missed-run error and a count of the
    /// rest. For example, errors [missed, e1, e2] give LastHasNotRun true and SyncErrorCount 2.
    /// With more than one SynchronizationMissedError, SingleOrDefault throws.
    /// </summary>
    public sealed class FailureStatus
    {
        private readonly SynchronizationMissedError? _synchronizationMissedError;

        public FailureStatus(SynchronizationFailure failure)
        {
            _synchronizationMissedError = failure.Errors.OfType<SynchronizationMissedError>().SingleOrDefault();
            StartedAt = failure.StartedAt;
            FailedAt = failure.FailedAt;
            SyncErrorCount = failure.Errors.Count(error => error is not SynchronizationMissedError);
        }


        public DateTime? StartedAt { get; }
        public DateTime? FailedAt { get; }
        public int SyncErrorCount { get; }

        /// <summary>
        /// The attribute lets callers read StartedAt and FailedAt without null checks once HasRun
        /// is true, but the check itself looks only at StartedAt.
        /// </summary>
        [MemberNotNullWhen(true, nameof(StartedAt), nameof(FailedAt))]
        public bool HasRun => StartedAt.HasValue;
        /// <summary>
        /// True when the failure carried a missed-run error, which is also the source of
        /// LastMissedAt.
        /// </summary>
        [MemberNotNullWhen(true, nameof(LastMissedAt), nameof(LastMissedAt))]
        public bool LastHasNotRun => _synchronizationMissedError is not null;
        public DateTime? LastMissedAt => _synchronizationMissedError?.LastMissedAt;
    }


    private readonly IValidateSourcePath _sourcePathValidator;
    private readonly ISendRequest _sender;
    private readonly IShowDialogs _showDialogs;


    /// <summary>
    /// Every public constructor and UpdateInfo end here. The initialization child model is built
    /// from the Info just assigned, before StartChangeTracking is called.
    /// </summary>
    private CustomBackupModel(CustomBackupInfo info, FailureStatus? lastFailedStatus, SynchronizationStage? synchronizationStage, double? synchronizationProgress, CustomRestoreStatus? restoreStatus, IValidateSourcePath sourcePathValidator, ISendRequest sender, IShowDialogs showDialogs)
    {
        Info = info;
        LastFailedStatus = lastFailedStatus;
        SynchronizationStage = synchronizationStage;
        SynchronizationProgress = synchronizationProgress;
        RestoreStatus = restoreStatus;
        _sourcePathValidator = sourcePathValidator;
        _sender = sender;
        _showDialogs = showDialogs;
        UpdateInitializationModel();

        StartChangeTracking();
    }

    /// <summary>
    /// Starts with no failure, synchronization or restore state.
    /// </summary>
    public CustomBackupModel(CustomBackupInfo info, IValidateSourcePath sourcePathValidator, ISendRequest sender, IShowDialogs showDialogs = null!)
        : this(info, null, null, null, null, sourcePathValidator, sender, showDialogs) { }

    /// <summary>
    /// Takes failure and progress from the given state. Restore status always starts as null on
    /// this path.
    /// </summary>
    public CustomBackupModel(CustomBackupState state, IValidateSourcePath sourcePathValidator, ISendRequest sender, IShowDialogs showDialogs)
        : this(state.Info, state.SynchronizationFailure is null ? null : new FailureStatus(state.SynchronizationFailure),
               state.SynchronizationProgress?.Stage, state.SynchronizationProgress?.Progress, null, sourcePathValidator, sender, showDialogs) { }


    /// <summary>
    /// The runtime state carries over, and CheckIsRunning is copied so that a running check keeps
    /// blocking actions. The child initialization model is rebuilt for the new Info's stage.
    /// </summary>
    public static CustomBackupModel UpdateInfo(CustomBackupInfo newInfo, CustomBackupModel source, IValidateSourcePath sourcePathValidator, ISendRequest sender, IShowDialogs showDialogs)
        => new(newInfo, source.LastFailedStatus, source.SynchronizationStage, source.SynchronizationProgress, source.RestoreStatus, sourcePathValidator, sender, showDialogs) { CheckIsRunning = source.CheckIsRunning };


    public CustomBackupInfo Info { get; private set; }
    public bool IsInitialized => Info.IsInitialized;
    public bool IsCorrupted => Info.IsCorrupted;

    public Guid Uid => Info.Uid;
    public string Name => Info.Name;
    public string SourcePath => Info.SourcePath;
    public TimeOnly ScheduledTime => Info.ScheduledTime;
    public long TotalSize => Info.TotalSize;

    public FailureStatus? LastFailedStatus { get; private set; }
    public CustomRestoreStatus? RestoreStatus { get; private set; }
    /// <summary>
    /// A null status counts as not restoring. Only an existing, unfinished status makes this true.
    /// </summary>
    public bool IsRestoring => RestoreStatus?.IsFinished == false;
    public SynchronizationStage? SynchronizationStage { get; private set; }
    public double? SynchronizationProgress { get; private set; }

    public bool CheckIsRunning { get; private set; }

    [MemberNotNullWhen(true, nameof(SynchronizationStage))]
    public bool IsSynchronizing => SynchronizationStage.HasValue;

    /// <summary>
    /// For example, an initialized backup with no stage, no running restore and no running check
    /// can synchronize. Any non-null stage blocks it, even Canceled.
    /// </summary>
    public bool CanSynchronize => IsInitialized && !IsSynchronizing && !IsRestoring && !CheckIsRunning;
    public bool ShowSynchronizationProgress => SynchronizationStage is CustomBackups.Synchronization.SynchronizationStage.Preparing or CustomBackups.Synchronization.SynchronizationStage.Synchronizing or CustomBackups.Synchronization.SynchronizationStage.Cleanup;
    /// <summary>
    /// Unlike synchronizing, restoring does not require initialization. It does require uncorrupted
    /// data and TotalSize above zero.
    /// </summary>
    public bool CanRestore => !IsCorrupted && !IsSynchronizing && !IsRestoring && !CheckIsRunning && (TotalSize > 0);
    public bool CanDelete => !IsSynchronizing && !IsRestoring && !CheckIsRunning;

    public INotifyPropertyChanged? InitializeBackupModel { get; private set; }
    /// <summary>
    /// Not initialized without RestorePath gives NotInitialized. Not initialized with a RestorePath
    /// gives NotCompleted. Otherwise the stage is Initialized.
    /// </summary>
    public CustomBackupInitStage Stage => !Info.IsInitialized
        ? Info.RestorePath is null
            ? CustomBackupInitStage.NotInitialized
            : CustomBackupInitStage.NotCompleted
        : CustomBackupInitStage.Initialized;


    public void UpdateSynchronizationProgress(SynchronizationProgress? state)
    {
        // A late progress update after cancellation, or when no sync is tracked, is dropped so the
        // model stays idle or Canceled instead of briefly showing a running stage.
        if (SynchronizationStage is null or CustomBackups.Synchronization.SynchronizationStage.Canceled
            && state?.Stage is CustomBackups.Synchronization.SynchronizationStage.Preparing or CustomBackups.Synchronization.SynchronizationStage.Synchronizing or CustomBackups.Synchronization.SynchronizationStage.Cleanup) return;

        // A null state clears both stage and progress, which ends IsSynchronizing.
        SynchronizationStage = state?.Stage;
        SynchronizationProgress = state?.Progress;

        NotifyChanges();
    }

    public void SetLastFailure(SynchronizationFailure? failure)
    {
        // Passing null clears the failure. Otherwise the errors are summarized once, here.
        LastFailedStatus = failure is null ? null : new FailureStatus(failure);
        NotifyChanges();
    }

    public void SetRestoreStatus(CustomRestoreStatus? restoreStatus)
    {
        RestoreStatus = restoreStatus;
        NotifyChanges();
    }

    public async Task AskForRestoreCancellation()
    {
        // Only valid while a restore is running.
        Check.State(RestoreStatus?.IsFinished == false, "Restore must be in progress");

        // QuestionDialogResult.No is passed as the default answer. The restore continues unless
        // the user explicitly picks the cancel option.
        var confirmCancellation =
            await _showDialogs.AskYesNoAsync(
                    Nls["Cancel data restore"],
                    Nls["Do you really want to stop the data restore operation? Restored data will be incomplete!"],
                    Nls["Cancel restore"],
                    Nls["Continue restore"],
                    QuestionDialogResult.No
                );

        // Only the cancellation request is sent. RestoreStatus stays as it is until
        // SetRestoreStatus is called.
        if (confirmCancellation)
            await _sender.Send(new Request(){ BackupUid = Uid });
    }


    public void OnCheckStarted()
    {
        // Blocks synchronize, restore and delete until OnCheckFinished.
        CheckIsRunning = true;
        NotifyChanges();
    }

    public void OnCheckFinished(bool isCorrupted)
    {
        CheckIsRunning = false;
        // The check result is written into a copy of Info, so the new corruption flag feeds
        // CanRestore.
        Info = Info with { IsCorrupted = isCorrupted };
        NotifyChanges();
    }


    private void UpdateInitializationModel()
    {
        // The previous child is unsubscribed before it is replaced. The Initialized stage yields
        // no child.
        UnsubscribeChanged(InitializeBackupModel);

        InitializeBackupModel = Stage switch
        {
            CustomBackupInitStage.NotInitialized =>
                new InitializeBackupModel(
                    () => SourcePath,
                    ConfirmConfiguredPath,
                    _showDialogs
                ),
            CustomBackupInitStage.NotCompleted =>
                new CompleteInitializationModel(
                    Uid,
                    () => (SourcePath, Info.RestorePath!),
                    _sourcePathValidator,
                    UseRestorePath,
                    RejectRestorePath,
                    _showDialogs
                ),
            _ => null,
        };

        SubscribeChanged(InitializeBackupModel);
    }

    /// <summary>
    /// Asks for initialization using the configured source path. Local state changes only when the
    /// resulting info comes back.
    /// </summary>
    private async Task ConfirmConfiguredPath()
        => await _sender.Send(new InitializeBackup.Request(Uid));

    /// <summary>
    /// Adopts the restore path as the new SourcePath by sending an update. This model's Info is not
    /// changed here.
    /// </summary>
    private async Task UseRestorePath()
        => await _sender.Send(new UpdateBackup.Request(Info with { SourcePath = Info.RestorePath! }));

    /// <summary>
    /// Order matters. Clearing RestorePath first moves Stage to NotInitialized, so
    /// UpdateInitializationModel then builds an InitializeBackupModel. The cast check confirms that
    /// before the available source data is shown.
    /// </summary>
    private async Task RejectRestorePath()
    {
        Info = Info with { RestorePath = null };
        UpdateInitializationModel();
        NotifyChanges();

        var model = InitializeBackupModel as InitializeBackupModel;
        Check.State(model is not null, "Wrong initialize model type");

        await model.ShowAvailableSourceData();
    }
}
