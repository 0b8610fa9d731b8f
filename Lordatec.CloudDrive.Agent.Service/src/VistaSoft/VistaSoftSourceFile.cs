/*
 * Represents VistaSoft data files as upload sources, together with their tombstones. A tombstone
 * is a sibling file with ".deleted" appended whose raw bytes, Base64-encoded, stand in for the
 * hash of a deleted file. The base constructor strips that extension, so a file and its tombstone
 * map to the same names. Encrypted checks each file and tombstone against the encryption settings
 * fetched on every call and decrypts them when needed, while Normal reads the bytes as stored.
 * Keys reads the key file and returns a rewritten in-memory copy.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.Encryption;
using Lordatec.Framework;
using Lordatec.Framework.Common.FileAccess;
using System.IO.Enumeration;
using CryptoStream = Lordatec.Encryption.CryptoStream;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

public abstract class VistaSoftSourceFile : SourceFile
{
   public const string TombstoneExtension = ".deleted";

   protected VistaSoftSourceFile(string pathName, string filePath)
      : base(GetSourceFileName(pathName), GetSourceFileName(filePath))
   {
   }

   /// <summary>
   /// The extension is compared case-insensitively; for example, "Images\a.dcm.DELETED" becomes
   /// "Images\a.dcm". Check.State tests for an extension before the stripping.
   /// </summary>
   private static string GetSourceFileName(string filePath)
   {
      Check.State(Path.HasExtension(filePath), "SourceFile must have an extension.");
      return filePath.EndsWith(TombstoneExtension, StringComparison.InvariantCultureIgnoreCase)
         ? Path.Combine(Path.GetDirectoryName(filePath)!, Path.GetFileNameWithoutExtension(filePath))
         : filePath;
   }

   /// <summary>
   /// Reads exactly Length bytes; for example, the bytes 01 02 03 give "AQID". ReadExactly throws
   /// EndOfStreamException when the stream ends early.
   /// </summary>
   private static string ReadHashFromTombstone(Stream tombstoneStream)
   {
      var bytes = new byte[tombstoneStream.Length];
      tombstoneStream.ReadExactly(bytes, 0, bytes.Length);
      return Convert.ToBase64String(bytes);
   }

   /// <summary>
   /// Substring skips directoryId plus one separator character; for example, "QC/Images/x.dcm" with
   /// directoryId "QC" gives "Images/x.dcm", which is appended to directoryPath. A pathName that
   /// equals directoryId makes Substring throw.
   /// </summary>
   public static bool TryGetFilePath(string pathName, string directoryPath, string directoryId, [NotNullWhen(true)] out string? filePath)
   {
      if (string.IsNullOrEmpty(directoryPath) || !pathName.StartsWith(directoryId))
      {
         filePath = null;
         return false;
      }

      var relativePath = pathName.Substring(directoryId.Length + 1);
      filePath = Path.Combine(directoryPath, Path.Combine(relativePath));
      return true;
   }

   public sealed class Encrypted : VistaSoftSourceFile
   {
      private readonly string _filePath;
      /// <summary>
      /// Called on every read, so a change to the key or the flag takes effect without recreating
      /// the file object.
      /// </summary>
      private readonly Func<(ProtectionProvider?, bool)> _getEncryptionSettings;

      public Encrypted(string pathName, string filePath,
         Func<(ProtectionProvider? provider, bool enableEncryption)> getEncryptionSettings)
         : base(pathName, filePath)
      {
         _filePath = filePath;
         _getEncryptionSettings = getEncryptionSettings;
      }

      /// <summary>
      /// With encryption enabled, the stream must be encrypted and a provider must exist, and a
      /// decrypting wrapper is returned. With it disabled, an encrypted stream is rejected and the
      /// plain stream is rewound. On any failure the opened stream is disposed, because the caller
      /// never receives it.
      /// </summary>
      public override Stream OpenRead()
      {
         var stream = base.OpenRead();
         try
         {
            var (provider, enableEncryption) = _getEncryptionSettings();
            if (enableEncryption)
            {
               if (!CryptoStream.IsEncryptedStream(stream))
                  throw new FileShouldBeEncryptedException();

               if (provider == null)
                  throw new CryptographicException($"File '{_filePath}' is encrypted, but key file is corrupt or missing!");

               return CryptoStream.ForReading(stream, provider.ForReading);
            }

            if (CryptoStream.IsEncryptedStream(stream))
               throw new CryptographicException($"File '{_filePath}' is encrypted, although encryption is disabled!");

            stream.Seek(0, SeekOrigin.Begin);
            return stream;
         }
         catch (Exception)
         {
            stream.Dispose();
            throw;
         }
      }

      /// <summary>
      /// Returns null when no tombstone exists. With encryption enabled, the tombstone must be
      /// encrypted and a provider must exist. With it disabled, a plain tombstone is read as is,
      /// and an encrypted one is decrypted if a provider exists; with no provider, the raw stream
      /// is used.
      /// </summary>
      private string? ReadTombstoneHash()
      {
         try
         {
            var (provider, enableEncryption) = _getEncryptionSettings();
            using var tombstoneFileStream = SystemFile.OpenRead($"{FullPath}.deleted");
            if (enableEncryption && !CryptoStream.IsEncryptedStream(tombstoneFileStream))
               throw new FileShouldBeEncryptedException();

            var readAsIs = !enableEncryption && provider != null && !CryptoStream.IsEncryptedStream(tombstoneFileStream);
            if (readAsIs)
               tombstoneFileStream.Seek(0, SeekOrigin.Begin);
            using var decryptStream = provider == null || readAsIs
               ? enableEncryption
                  ? throw new CryptographicException()
                  : tombstoneFileStream
               : CryptoStream.ForReading(tombstoneFileStream, provider.ForReading);
            var hash = ReadHashFromTombstone(decryptStream);
            return hash;
         }
         catch (FileNotFoundException)
         {
            return null;
         }
      }

      /// <summary>
      /// A tombstone takes precedence: the method returns false with the tombstone hash and no
      /// stream, so the deleted file is not opened.
      /// </summary>
      public override bool TryOpenReadWithHash(out Stream? stream, out string hash)
      {
         var tombstoneHash = ReadTombstoneHash();
         if (tombstoneHash != null)
         {
            stream = null;
            hash = tombstoneHash;
            return false;
         }

         return base.TryOpenReadWithHash(out stream, out hash);
      }

      /// <summary>
      /// For a tombstone, the size is unknown and the cloud is flagged for a refresh.
      /// </summary>
      public override (string Hash, long? Size, bool CloudNeedsRefresh) GetInfo()
      {
         var tombstoneHash = ReadTombstoneHash();
         if (tombstoneHash == null)
            return base.GetInfo();

         return (tombstoneHash, null, true);
      }

      /// <summary>
      /// A file that exists only as a tombstone reports size 0; a tombstone that cannot be
      /// decrypted gives null instead of throwing.
      /// </summary>
      public override long? SafeGetFileSize()
      {
         var fileSize = base.SafeGetFileSize();
         if (fileSize != null)
            return fileSize;

         try
         {
            return ReadTombstoneHash() != null ? 0 : null;
         }
         catch (CryptographicException)
         {
            return null;
         }
      }
   }

   /// <summary>
   /// Reads files and tombstones as stored, with no encryption checks.
   /// </summary>
   public sealed class Normal : VistaSoftSourceFile
   {
      public Normal(string pathName, string filePath) : base(pathName, filePath)
      {
      }

      public override Stream OpenRead()
      {
         var stream = base.OpenRead();
         try
         {
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
         }
         catch (Exception)
         {
            stream.Dispose();
            throw;
         }
      }

      private string? ReadTombstoneHash()
      {
         try
         {
            using var tombstoneFileStream = SystemFile.OpenRead($"{FullPath}.deleted");
            var hash = ReadHashFromTombstone(tombstoneFileStream);
            return hash;
         }
         catch (FileNotFoundException)
         {
            return null;
         }
      }

      public override bool TryOpenReadWithHash(out Stream? stream, out string hash)
      {
         var tombstoneHash = ReadTombstoneHash();
         if (tombstoneHash != null)
         {
            stream = null;
            hash = tombstoneHash;
            return false;
         }

         return base.TryOpenReadWithHash(out stream, out hash);
      }

      public override (string Hash, long? Size, bool CloudNeedsRefresh) GetInfo()
      {
         var tombstoneHash = ReadTombstoneHash();
         if (tombstoneHash == null)
            return base.GetInfo();

         return (tombstoneHash, null, true);
      }

      /// <summary>
      /// Unlike Encrypted, nothing is caught here, so errors reading the tombstone reach the
      /// caller.
      /// </summary>
      public override long? SafeGetFileSize()
      {
         var fileSize = base.SafeGetFileSize();
         if (fileSize != null)
            return fileSize;

         return ReadTombstoneHash() != null ? 0 : null;
      }
   }

   /// <summary>
   /// The source name is always "Encryption.key", whatever the file path is.
   /// </summary>
   public sealed class Keys : VistaSoftSourceFile
   {
      public Keys(string filePath) : base("Encryption.key", filePath)
      {
      }

      /// <summary>
      /// The active certificate, if any, is moved to the end of the old-certificate list; for
      /// example, active A with old [B, C] gives [B, C, A]. A new key file is written into memory
      /// with null for its first two arguments and the original DbKeys. The stream is flushed and
      /// rewound, and the caller owns it.
      /// </summary>
      public override Stream OpenRead()
      {
         using var originalKeyFile = base.OpenRead();
         // A key file this machine cannot unprotect is a cryptographic failure of this file, as
         // the upload records it.
         using var originalFile = KeyFile.TryRead(originalKeyFile, out var read)
            ? read
            : throw new CryptographicException("Cannot read key-file. Maybe it is from another machine?");

         var stream = new MemoryStream();

         var oldKeys = originalFile.ActiveCertificate == null
            ? originalFile.OldCertificates.ToArray()
            : originalFile.OldCertificates.Append(originalFile.ActiveCertificate).ToArray();

         KeyFile.WriteNew(stream, null, null, oldKeys, originalFile.DbKeys);
         stream.Flush();
         stream.Seek(0, SeekOrigin.Begin);
         return stream;
      }
   }
}
