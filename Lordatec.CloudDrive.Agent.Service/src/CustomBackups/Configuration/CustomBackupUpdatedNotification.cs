/*
 * Notification that carries an updated backup, given to the constructor and exposed read-only.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public sealed class CustomBackupUpdatedNotification : INotification
{
   public CustomBackupUpdatedNotification(CustomBackupInfo backup)
   {
      Backup = backup;
   }


   public CustomBackupInfo Backup { get; }
}
