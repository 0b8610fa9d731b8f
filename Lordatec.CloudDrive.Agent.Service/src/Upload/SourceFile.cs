using System.IO;
using System.Security.Cryptography;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.Framework.Common.FileAccess;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// A file to upload, addressed by path relative to the data root and by absolute path.
/// </summary>
public abstract class SourceFile
{
   protected SourceFile(string relativePath, string filePath)
   {
      PathName = relativePath;
      FullPath = filePath;
   }

   /// <summary>
   ///    The absolute path of the file on disk from which it was provided.
   /// </summary>
   public string FullPath { get; }

   /// <summary>
   ///    The path of the file relative to the watched data root.
   /// </summary>
   public string PathName { get; }

   public virtual Stream OpenRead() => SystemFile.OpenRead(FullPath);

   public (Stream Stream, string Hash) OpenReadWithHash()
   {
      Stream stream = OpenRead();
      return stream.CreateMd5Hash();
   }

   /// <summary>
   /// Reads the whole stream to hash it; the base never asks for a cloud refresh.
   /// </summary>
   public virtual (string Hash, long? Size, bool CloudNeedsRefresh) GetInfo()
   {
      (Stream stream, string hash) = OpenReadWithHash();
      using (stream)
      {
         return (hash, stream.Length, false);
      }
   }

   /// <summary>
   /// IO and cryptographic failures give nulls instead of throwing; other exceptions still
   /// propagate.
   /// </summary>
   public (string? Hash, long? Size, bool CloudNeedsRefresh) SafeGetInfo()
   {
      try
      {
         return GetInfo();
      }
      catch (IOException)
      {
         return (null, null, false);
      }
      catch (CryptographicException)
      {
         return (null, null, false);
      }
   }

   public virtual long? SafeGetFileSize()
   {
#pragma warning disable INF001
      // Returns null for a missing file or a failed read instead of throwing.
      if (!SystemFile.SafeFileExists(FullPath))
#pragma warning restore INF001
      {
         return null;
      }
      try
      {
#pragma warning disable INF001
         return SystemFile.GetFileSize(FullPath);
#pragma warning restore INF001
      }
      catch (IOException)
      {
         return null;
      }
   }

   public override string ToString()
   {
      return $"{GetType().Name} {PathName} @ {FullPath}";
   }

   /// <summary>
   ///    Opens the source file for reading. The stream that gets passed out of this method should only be read sequentially
   ///    and should never be seeked.
   /// </summary>
   /// <remarks>
   ///    Caller is responsible to close/dispose the stream.
   /// </remarks>
   public virtual bool TryOpenReadWithHash(out Stream? stream, out string? hash)
   {
      (stream, hash) = OpenReadWithHash();
      // The base always succeeds; failures surface as exceptions from OpenReadWithHash.
      return true;
   }
}
