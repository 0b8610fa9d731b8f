/*
 * Records a failed upload attempt against the stored backup file and passes its effects on. The
 * handler loads the file by ID and publishes a quota notification when the error is an
 * insufficient-quota error. It then merges the error into the file through AddFailure, saves the
 * file, and publishes the change returned by CurrentUploadCache.OnUploadFailed. The old error and
 * upload state are read before AddFailure because AddFailure replaces the error.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.Framework.Common.Logging;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class AddUploadErrorHandler(IRepository<BackupFile> backupFiles, IPublisher publisher,
  CurrentUploadCache currentUploadCache, NewUploadsNotifier newUploadsNotifier,
  ILogger<AddUploadErrorHandler> logger) : IRequestHandler<AddUploadErrorRequest>
{
  public async Task Handle(AddUploadErrorRequest request, CancellationToken cancellationToken)
  {
    var backupFile = await backupFiles.GetAsync(request.FileId);
    // Cancellation is checked only after the lookup, so a request cancelled by then neither saves
    // nor publishes anything.
    cancellationToken.ThrowIfCancellationRequested();

    if (backupFile == null)
    {
      logger.InfoFormat("File with ID '{0}' was not found. Probably the data base path has changed.", request.FileId);
      return;
    }

    if (request.Error is InsufficientQuotaError insufficientQuotaError)
    {
      await publisher.Publish(
        new QuotaReachedNotification(insufficientQuotaError.QuotaSizeBytes, insufficientQuotaError.BytesUsed),
        cancellationToken);
    }

    var oldError = backupFile.Error;
    var wasUploaded = backupFile.IsUploaded;

    backupFile.AddFailure(request.Error, logger);
    await backupFiles.UpsertAsync(backupFile);

    await publisher.Publish(currentUploadCache.OnUploadFailed(backupFile.Error, oldError), cancellationToken);

    if (wasUploaded && !backupFile.IsUploaded)
    {
      newUploadsNotifier.NotifyNewUploadsAvailable();
    }
  }
}
