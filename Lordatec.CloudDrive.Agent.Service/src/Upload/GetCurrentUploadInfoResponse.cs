/*
 * Snapshot returned to callers; the upload state and errors must be set on creation, and the pause
 * flag defaults to false.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class GetCurrentUploadInfoResponse
{
   public required FileTransferState UploadState { get; init; }

   public required List<ErrorGrouping> Errors { get; init; }

   public bool IsPaused { get; init; }
}
