/*
 * Published by SynchronizationControl.NotifyStarted before any upload-cache change, carrying the
 * backup whose run has started.
 */
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

public sealed class SynchronizationStartedNotification : INotification
{
    /// <summary>
    /// The backup being synchronized
    /// </summary>
    public required CustomBackupInfo Backup
    {
        get; init;
    }
}
