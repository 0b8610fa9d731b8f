/*
 * Mutable holder for the cached upload state and grouped errors; Reset replaces both with fresh
 * values and Copy builds a new holder.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class CurrentUploadCacheContent
{
   public FileTransferState UploadState { get; set; } = FileTransferState.CreateInitial();

   public List<ErrorGrouping> Errors { get; set; } = new();

   public void Reset()
   {
      Errors = new List<ErrorGrouping>();
      UploadState = FileTransferState.CreateInitial();
   }

   public CurrentUploadCacheContent Copy()
      => new()
      {
         UploadState = UploadState with { },
         Errors = Errors
      };
}
