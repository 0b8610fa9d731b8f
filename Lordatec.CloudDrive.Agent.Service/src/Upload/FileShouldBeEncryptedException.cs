/*
 * Marker cryptographic exception that CryptographicError reports as a corrupt encryption header.
 */
using System.Security.Cryptography;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public class FileShouldBeEncryptedException : CryptographicException
{
   public FileShouldBeEncryptedException()
   {
   }
}
