using MediatR;
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

/// <summary>
/// Message that carries information about the currently running or last restore operation for a custom backup.
/// </summary>
public sealed class CustomRestoreStatusNotification : INotification
{
    /// <summary>
    /// Gets the backup instance for which the restore was executed.
    /// </summary>
    public CustomBackupInfo Backup { get; }

    /// <summary>
    /// Gets the detailed status of the restore operation or NULL if the restore has completed or been canceled.
    /// </summary>
    public CustomRestoreStatus? Status { get; }

    /// <summary>
    /// Gets a value indicating that the restore operation has completed or has been canceled.
    /// </summary>
    [MemberNotNullWhen(false, nameof(Status))]
    public bool IsCompletedOrCanceled => Status is null;

    public CustomRestoreStatusNotification(CustomBackupInfo backup, CustomRestoreStatus? status)
    {
        // A status, when given, must belong to the same backup; a null status means completed or
        // canceled.
        Lordatec.Framework.Check.Argument(status is null || backup.Uid == status.BackupUid, "arguments don't match");

        Backup = backup;
        Status = status;
    }

    /// <summary>
    /// Notification sent once a restore is removed, carrying no status.
    /// </summary>
    public static CustomRestoreStatusNotification CompletedOrCanceled(CustomBackupInfo backup)
    {
        return new CustomRestoreStatusNotification(backup, null);
    }
}
