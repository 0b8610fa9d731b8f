/*
 * Upload error for a file that failed with a cryptographic exception; the exception-taking
 * constructor makes it permanent, and GetMessage reports either a file that should be encrypted
 * but is not, or a file that could not be decrypted.
 */
using System.Security.Cryptography;
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class CryptographicError : UploadError
{
   public CryptographicError(CryptographicException ex, string file)
   {
      File = file;
      Message = ex.Message;
      // Only FileShouldBeEncryptedException sets the corrupt-header flag, which selects the first
      // message text.
      HasCorruptHeader = ex is FileShouldBeEncryptedException;
      MakePermanent();
   }

   public CryptographicError()
   {
   }

   public bool HasCorruptHeader { get; [UsedImplicitly] init; }

   public string Message { get; [UsedImplicitly] init; }

   public string File { get; [UsedImplicitly] init; }

   public override string GroupName => Nls["Cryptographic error"];

   public override string GetMessage()
   {
      return HasCorruptHeader
         ? Nls["Encryption error: The file {0} is not properly encrypted.\nEither there is a malware attack or the file system is defect or maybe VistaSoft is encrypting the files.", File]
         : Nls["Cryptographic error: Could not decrypt the file {0}.\nEither there is malware attack or the file system is defect.", File];
   }
}
