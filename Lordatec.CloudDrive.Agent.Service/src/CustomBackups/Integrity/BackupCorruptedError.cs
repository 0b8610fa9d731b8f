/*
 * Error for a third-party backup found damaged, whose localized message names the backup and says
 * it cannot be restored until resynchronized; only the constructor taking the backup is marked as
 * setting required members.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;

public sealed class BackupCorruptedError : CustomBackupError
{
   [SetsRequiredMembers]
   public BackupCorruptedError(CustomBackupInfo backup)
      : base(backup)
   {
   }

   public BackupCorruptedError()
   {
   }

   public override string GroupName => Nls["Third-party backup damaged"];

   public override string GetMessage()
   {
      return Nls["The third-party backup '{0}' is damaged! It cannot be restored until the data is resynchronized.", Info.Name];
   }
}
