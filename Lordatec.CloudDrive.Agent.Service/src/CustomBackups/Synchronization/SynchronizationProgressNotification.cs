/*
 * Carries a backup's progress. SynchronizationControl sends null when a run is canceled and
 * SynchronizationProgress.Canceled from CancelAll.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

public sealed class SynchronizationProgressNotification : INotification
{
    public SynchronizationProgressNotification(Guid backupUid, SynchronizationProgress? progress)
    {
        BackupUid = backupUid;
        Progress = progress;
    }

    public Guid BackupUid { get; }

    public SynchronizationProgress? Progress { get; }
}
