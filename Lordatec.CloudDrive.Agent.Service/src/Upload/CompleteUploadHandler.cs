/*
 * Applies a finished upload to the stored backup file and updates the in-memory progress. With
 * upload info, the file's upload and local info are set from it. Without it, the file is marked
 * deleted in the cloud and the effective upload size becomes the negative of the dropped payload.
 * After saving, CurrentUploadCache.OnUploadCompleted receives the file size, the upload size and
 * the error the file had before, and its notification is published.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.Framework;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class CompleteUploadHandler(IRepository<BackupFile> backupFiles, IPublisher publisher,
  CurrentUploadCache currentUploadCache, ILogger<CompleteUploadHandler> logger) : IRequestHandler<CompleteUploadRequest>
{
  public async Task Handle(CompleteUploadRequest request, CancellationToken cancellationToken)
  {
    var backupFile = await backupFiles.GetAsync(request.FileId);
    cancellationToken.ThrowIfCancellationRequested();

    if (backupFile == null)
    {
      logger.InfoFormat("File with ID '{0}' was not found. Probably the data base path has changed.", request.FileId);
      return;
    }

    var effectiveUploadSize = request.UploadSize;
    var oldError = backupFile.Error;

    if (request.UploadInfo != null)
    {
      backupFile.SetUploadInfo(request.UploadInfo);
    }
    else
    {
      // The returned value replaces the requested size, for example -2048 for a removed 2048-byte
      // upload, so the byte statistics shrink by the removed payload.
      effectiveUploadSize = backupFile.MarkDeletedInCloud();
    }

    await backupFiles.UpsertAsync(backupFile);

    // A cloud deletion counts as zero bytes transferred; otherwise FileSize holds the payload size
    // set by SetUploadInfo.
    var fileSize = request.UploadInfo == null ? 0L : backupFile.FileSize;
    Check.State(fileSize != null, "SetUploadInfo guarantees FileSize is set");

    await publisher.Publish(
      currentUploadCache.OnUploadCompleted(fileSize.Value, effectiveUploadSize, oldError),
      cancellationToken);
  }
}
