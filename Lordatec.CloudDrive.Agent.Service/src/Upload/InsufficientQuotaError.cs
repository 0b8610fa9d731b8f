/*
 * Upload error for a file larger than the free space left in the subscription quota. It keeps the
 * file path, file size, quota and used bytes, and its message shows the file size against the free
 * space in readable units.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class InsufficientQuotaError : UploadError
{
   private string _fileFullPath;
   private long _fileSizeBytes;
   private long _quotaSizeBytes;
   private long _bytesUsed;

   public InsufficientQuotaError(string fileFullPath, long fileSizeBytes, long quotaSizeBytes, long bytesUsed)
   {
      FileFullPath = fileFullPath;
      FileSizeBytes = fileSizeBytes;
      QuotaSizeBytes = quotaSizeBytes;
      BytesUsed = bytesUsed;
      MakePermanent();
      // Assigned after MakePermanent, this replaces its one-hour block with 30 minutes while the
      // error stays permanent.
      BlockedUntil = SystemTime.Now().AddMinutes(30);
   }

   public InsufficientQuotaError()
   {
   }

   public string FileFullPath
   {
      get => _fileFullPath;
      [UsedImplicitly]
      set => _fileFullPath = value;
   }

   public long FileSizeBytes
   {
      get => _fileSizeBytes;
      [UsedImplicitly]
      set => _fileSizeBytes = value;
   }

   public long QuotaSizeBytes
   {
      get => _quotaSizeBytes;
      [UsedImplicitly]
      set => _quotaSizeBytes = value;
   }

   public long BytesUsed
   {
      get => _bytesUsed;
      [UsedImplicitly]
      set => _bytesUsed = value;
   }

   public override string GroupName => Nls["Insufficient storage space for file"];

   public override string GetMessage()
   {
      var size = new ByteSizeDisplay(FileSizeBytes);
      // Free space is clamped at zero: with a quota of 10 GB and 12 GB used, the message shows 0
      // instead of a negative size.
      var free = new ByteSizeDisplay(Math.Max(QuotaSizeBytes - BytesUsed, 0));
      return Nls["File '{0}' could not be uploaded, because it is larger ({1}) than the free storage ({2}) of your subscription.", FileFullPath, size.Display, free.Display];
   }
}
