/*
 * MediatR notifications for third-party backup integrity: a check's start and finish, identified
 * by backup Uid, with the finish carrying the corruption result, plus one linking a reinitialized
 * backup to the Uid it replaces.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;

public sealed class CustomBackupCheckFinishedNotification : INotification
{
   public CustomBackupCheckFinishedNotification(Guid backupUid, bool isCorrupted)
   {
      BackupUid = backupUid;
      IsCorrupted = isCorrupted;
   }

   public Guid BackupUid { get; }
   public bool IsCorrupted { get; }
}

public sealed class CustomBackupCheckStartedNotification : INotification
{
   public CustomBackupCheckStartedNotification(Guid backupUid)
   {
      BackupUid = backupUid;
   }

   public Guid BackupUid { get; }
}

public sealed class CustomBackupReinitializedNotification : INotification
{
   public CustomBackupReinitializedNotification(CustomBackupInfo newBackup, Guid oldBackupUid)
   {
      NewBackup = newBackup;
      OldBackupUid = oldBackupUid;
   }

   public CustomBackupInfo NewBackup { get; }
   public Guid OldBackupUid { get; }
}
