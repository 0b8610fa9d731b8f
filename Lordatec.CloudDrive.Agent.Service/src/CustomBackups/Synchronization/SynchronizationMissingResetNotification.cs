/*
 * Names a backup by UID, with the SynchronizationFailure behind it when there is one. Building it
 * from a failure copies the failure's BackupUid, so the two always agree; the Guid-only
 * constructor leaves Failure null.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

public sealed class SynchronizationMissingResetNotification : INotification
{
    public SynchronizationMissingResetNotification(SynchronizationFailure synchronizationFailure)
    {
        BackupUid = synchronizationFailure.BackupUid;
        Failure = synchronizationFailure;
    }

    public SynchronizationMissingResetNotification(Guid backupUid)
    {
        BackupUid = backupUid;
        Failure = null;
    }

    public Guid BackupUid { get; }
    public SynchronizationFailure? Failure { get; }
}
