namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

/// <summary>
/// Published before the run is registered, right after the stored failures are cleared.
/// </summary>
public sealed class SynchronizationStartingNotification : INotification
{
    /// <summary>
    /// The UID of the backup
    /// </summary>
    public required Guid BackupUid { get; init; }
}
