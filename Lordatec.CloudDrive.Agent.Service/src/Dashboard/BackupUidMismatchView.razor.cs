/*
 * Copies the backup and local data sizes from the model and formats its last upload time for
 * display when a model is set.
 */
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Razor;

namespace Lordatec.CloudDrive.Agent.Service.Dashboard
{
   public partial class BackupUidMismatchView : View<BackupUidMismatchInfo>
   {
      private ByteSizeDisplay    TotalBackupDataSize { get; set; }
      private ByteSizeDisplay    TotalLocalDataSize  { get; set; }

      private string             LastUploadAt        { get; set; }

      protected override void OnModelSet(BackupUidMismatchInfo previous)
      {
         TotalBackupDataSize = Model.TotalBackupDataSize;
         TotalLocalDataSize  = Model.TotalLocalDataSize;

         // Stays null when no upload time exists; otherwise shows local time in the current
         // culture's short date and time pattern.
         LastUploadAt = Model.LastUploadUtc?.ToLocalTime().ToString("g");
      }
   }
}
