using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

/// <summary>
/// Published once a synchronization has completed, after its running entry has been removed, and
/// before the upload cache change is reported.
/// </summary>
public sealed class SynchronizationCompletedNotification : INotification
{
    /// <summary>
    /// The final state of the backup
    /// </summary>
    public required CustomBackupInfo FinalBackup { get; init; }
}
