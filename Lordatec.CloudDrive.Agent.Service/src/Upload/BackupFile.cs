/*
 * Persistent record of one local file in the backup: its path, last known hash and size, deletion
 * flags, last upload info and current error. Its ID is the normalized path name, so lookups by
 * path must use the same normalization. Local info is refreshed from a SourceFile by
 * UpdateIfNecessary or by the integrity check. Upload info is set after a completed upload, and
 * failures are merged into Error. IsUploaded is derived from these fields rather than stored, so
 * every mutator can change it indirectly.
 */
using System.Security.Cryptography;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Common;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.Framework;
using Lordatec.Framework.Common.FileAccess;
using Lordatec.Framework.Common.Logging;
using JetBrains.Annotations;
using ILogger = Lordatec.Framework.Common.Logging.ILogger;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

[PublicAPI]
public sealed class BackupFile : IDocument
{
  private string? _id;

  /// <summary>
  /// The normalized ID is computed on first access and cached; PathName is init-only, so the cached
  /// value cannot go stale.
  /// </summary>
  public string Id => _id ??= Lordatec.CloudDrive.Common.PathName.Normalize(PathName);

  public required string PathName { get; init; }

  public long? FileSize { get; private set; }

  public string? Hash { get; private set; }

  public UploadInfo? Upload { get; private set; }

  public UploadError? Error { get; private set; } // Reason e.g. last upload was not successful

  public bool IsDeletedLocally { get; private set; }

  public bool IsDeletedInCloud { get; private set; }

  public bool HasPermanentError => Error?.IsPermanent ?? false;

  public string? ErrorType => Error?.ErrorType;

  public UploadError? GetPermanentError()
  {
    return Error?.IsPermanent == true ? Error : null;
  }

  /// <summary>
  /// A file counts as uploaded when an upload exists, is marked uploaded, its source hash equals
  /// the current local hash and the file is not deleted locally; a file deleted both locally and in
  /// the cloud also counts. For example, a local edit that changes Hash makes the old upload stop
  /// matching, so IsUploaded becomes false.
  /// </summary>
  public bool IsUploaded =>
    Upload is
    {
      SourceFileHash: var uploadFileHash,
      IsUploaded: true
    } && uploadFileHash == Hash && !IsDeletedLocally
    || IsDeletedLocally && IsDeletedInCloud;

  public static BackupFile FromSourceFile(SourceFile sourceFile)
  {
    var (hash, size, isDeleted) = sourceFile.SafeGetInfo();

    return new BackupFile
    {
      PathName = sourceFile.PathName,
      FileSize = size,
      Hash = hash,
      IsDeletedLocally = isDeleted
    };
  }

  /// <summary>
  /// Refreshes local info from the source file and returns whether the record changed and should be
  /// saved. If the file is unchanged, the result is whether an error was cleared; otherwise it is
  /// true, including when reading fails with an IO or cryptographic exception and the failure is
  /// recorded instead.
  /// </summary>
  public bool UpdateIfNecessary(SourceFile sourceFile, ILogger logger)
  {
    // The error is cleared before the file is read, so an unchanged file that had an error still
    // reports a change.
    var hasErrorGrouping = ResetError();

    try
    {
      var (hash, size, isDeleted) = sourceFile.GetInfo();
      if (FileSize == size && Hash == hash && IsDeletedLocally == isDeleted)
      {
        return hasErrorGrouping;
      }

      FileSize = size;
      Hash = hash;
      IsDeletedLocally = isDeleted;
    }
    catch (IOException ex)
    {
      AddFailure(new FileIoError(ex, sourceFile.FullPath), logger, true);
    }
    catch (CryptographicException ex)
    {
      AddFailure(new CryptographicError(ex, sourceFile.FullPath), logger, true);
    }

    return true;
  }

  /// <summary>
  /// Resets the local file info and returns the size change caused by the reset.
  /// </summary>
  /// <returns>The size change caused by the reset.</returns>
  public long MarkDeletedInCloud()
  {
    // Both deletion flags are set, which keeps IsUploaded true through its deleted-in-both branch
    // even though Upload is cleared.
    IsDeletedInCloud = true;
    IsDeletedLocally = true;

    FileSize = null;
    Hash = null;

    var uploadInfo = Upload; // prevent warning on null reference
    Upload = null;

    // The delta is the negative payload size of the dropped upload, for example -2048 when a
    // 2048-byte upload is removed, and 0 when there was none.
    return uploadInfo == null ? 0 : -uploadInfo.PayloadSize;
  }

  public void AddFailure(UploadError error, ILogger logger, bool resetLocalFileInfo = false)
  {
    // The new error is combined with the existing one rather than replacing it, and the combined
    // result is what gets stored and logged.
    Error = error.CombineWith(Error);

    logger.WarnFormat("BackupFile '{0}' has error set to '{1}'. Details:\n{2}", PathName,
      TypeName.For(Error.GetType()), ObjectDetails.For(Error));

    // With hash and size cleared, the next comparison with the source file differs, so a later
    // UpdateIfNecessary stores fresh info instead of returning early.
    if (resetLocalFileInfo)
    {
      Hash = null;
      FileSize = null;
      IsDeletedLocally = false;
    }
  }

  public void SetUploadInfo(UploadInfo uploadInfo)
  {
    // Local info is taken from the upload itself, so right after this call IsUploaded equals
    // uploadInfo.IsUploaded.
    Hash = uploadInfo.SourceFileHash;
    FileSize = uploadInfo.PayloadSize;
    IsDeletedLocally = false;
    IsDeletedInCloud = false;

    Upload = uploadInfo;

    ResetError();
  }

  /// <summary>
  /// Reconciles the record with an integrity check. An upload with a different payload size or hash
  /// replaces Upload. A missing source file becomes a file-not-found error with local info reset;
  /// otherwise local info is refreshed. Returns true when anything changed, and unlike
  /// UpdateIfNecessary it does not clear the existing error first.
  /// </summary>
  public bool UpdateFromIntegrityCheckIfNecessary(SourceFile? sourceFile, UploadInfo? uploadInfo,
    ILogger logger)
  {
    Check.Argument(sourceFile == null || sourceFile.PathName == PathName, "Source file doesn't match");

    // The null-conditional comparison makes a null uploadInfo against an existing Upload count as
    // a change, which then clears Upload.
    var uploadChanged = uploadInfo?.PayloadSize != Upload?.PayloadSize ||
                        uploadInfo?.SourceFileHash != Upload?.SourceFileHash;
    if (uploadChanged)
    {
      Upload = uploadInfo;
    }

    if (sourceFile == null)
    {
      AddFailure(
        new FileIoError(new FileNotFoundException("File not found: '" + PathName + "'"), PathName), logger, true);
      return true;
    }

    try
    {
      var (hash, size, isDeleted) = sourceFile.GetInfo();
      if (Hash == hash && FileSize == size && IsDeletedLocally == isDeleted)
      {
        return uploadChanged;
      }

      Hash = hash;
      FileSize = size;
      IsDeletedLocally = isDeleted;
      // When local info changed and the check found no upload, the file is marked as deleted in
      // the cloud.
      IsDeletedInCloud = uploadInfo == null;
    }
    catch (IOException ex)
    {
      AddFailure(new FileIoError(ex, sourceFile.FullPath), logger, true);
    }
    catch (CryptographicException ex)
    {
      AddFailure(new CryptographicError(ex, sourceFile.FullPath), logger, true);
    }

    return true;
  }

  public DateTime? BlockedUntil => Error?.BlockedUntil;

  public bool HasInsufficientQuotaError => Error is InsufficientQuotaError;

  public void ResetInsufficientQuotaError()
  {
    // The precondition means a call while any other error, or none, is set fails the state check
    // instead of clearing it.
    Check.State(Error is InsufficientQuotaError, "Error is InsufficientQuotaError");

    Error = null;
  }

  /// <summary>
  /// Returns whether an error was present, which callers use as their changed flag.
  /// </summary>
  private bool ResetError()
  {
    var hadError = Error != null;

    Error = null;

    return hadError;
  }
}
