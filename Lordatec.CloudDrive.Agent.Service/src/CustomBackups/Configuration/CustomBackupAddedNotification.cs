/*
 * Notification that carries the newly added backup, which must be set at initialization.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public sealed class CustomBackupAddedNotification : INotification
{
   public required CustomBackupInfo Backup { get; init; }
}
