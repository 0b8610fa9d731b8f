/*
 * Immutable set of totals: the backup data size, the local data size and the optional time of the
 * last upload in UTC.
 */
using JetBrains.Annotations;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

[PublicAPI]
public sealed class BackupUidMismatchInfo
{
  public required long TotalBackupDataSize { get; init; }
  public required long TotalLocalDataSize { get; init; }
  public required DateTime? LastUploadUtc { get; init; }
}
