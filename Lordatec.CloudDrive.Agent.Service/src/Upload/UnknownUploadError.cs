/*
 * Upload error for an upload the cloud backend cancelled; it can be retried at once, and a repeat
 * of it becomes permanent.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class UnknownUploadError : UploadError
{
   private string _file;

   public string File
   {
      get => _file;
      [UsedImplicitly]
      set => _file = value;
   }

   public UnknownUploadError(string file)
   {
      File = file;
      BlockedUntil = SystemTime.Now();
   }

   public UnknownUploadError()
   {
   }

   protected override void BlockTemporary()
   {
      // Combining with a previous count of 1 gives 2 here, so the second failure is already
      // permanent.
      if (FailureCount >= 2)
      {
         MakePermanent();
      }
   }

   public override string GroupName => Nls["File upload cancelled by cloud backend"];

   public override string GetMessage()
   {
      return Nls["Upload of file '{0}' was cancelled by cloud backend. It will be retried!", File];
   }
}
