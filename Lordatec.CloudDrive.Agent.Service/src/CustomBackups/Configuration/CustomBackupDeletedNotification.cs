/*
 * Notification that names a deleted backup only by its Guid.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public sealed class CustomBackupDeletedNotification : INotification
{
   public required Guid BackupUid { get; init; }
}
