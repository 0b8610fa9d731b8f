/*
 * Upload error built from an IOException on a file; missing directories, drives or files and
 * over-long paths are made permanent, while other I/O failures keep the default temporary retry.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class FileIoError : UploadError
{
   public FileIoError(IOException ioException, string file)
   {
      File = file;
      Message = ioException.Message;

      // For example a FileNotFoundException becomes permanent at once, while a plain IOException
      // stays at failure count one.
      bool errorIsPermanent =
         ioException is DirectoryNotFoundException or DriveNotFoundException or FileNotFoundException or PathTooLongException;

      if (errorIsPermanent)
      {
         MakePermanent();
      }
   }

   public FileIoError()
   {
   }

   public string Message { get; [UsedImplicitly] init; }

   public string File { get; [UsedImplicitly] init; }

   public override string GroupName => Nls["Failed to read VistaSoft file"];

   public override string GetMessage()
   {
      // The file name is appended only when the exception message does not already contain it,
      // compared case-insensitively.
      return Message.Contains(File, StringComparison.InvariantCultureIgnoreCase)
         ? Nls["File IO error: {0}", Message]
         : Nls["File IO error: {0} on '{1}'", Message, File];
   }
}
