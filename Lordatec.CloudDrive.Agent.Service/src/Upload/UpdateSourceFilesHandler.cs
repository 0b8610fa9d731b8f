/*
 * Merges a batch of scanned source files into the backup file records, skipping unchanged ones.
 * Per batch it tallies new or changed files, the size change, permanent errors that cleared or
 * appeared, and pending records that became uploaded through the update. It then feeds these
 * tallies to the current upload cache and publishes what the cache returns, and finally signals
 * new uploads when records changed or errors cleared.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Common.Documents;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class UpdateSourceFilesHandler
    : IRequestHandler<UpdateSourceFilesRequest>
{
    private readonly IRepository<BackupFile> _backups;

    private readonly CurrentUploadCache _currentUploadCache;

    private readonly Framework.Common.Logging.ILogger _logger;

    private readonly NewUploadsNotifier _newUploadsNotifier;

    private readonly IPublisher _publisher;

    public UpdateSourceFilesHandler(
        IRepository<BackupFile> backups,
        CurrentUploadCache currentUploadCache,
        NewUploadsNotifier newUploadsNotifier,
        IPublisher publisher,
        ILogger<UpdateSourceFilesHandler> logger)
    {
        _backups = backups;
        _currentUploadCache = currentUploadCache;
        _newUploadsNotifier = newUploadsNotifier;
        _publisher = publisher;
        _logger = logger;
    }

    public async Task Handle(UpdateSourceFilesRequest request, CancellationToken ct)
    {
        var addedOrChangedFiles = 0;
        var sizeChange = 0L;
        var removedErrors = new List<ErrorGrouping>();
        var newErrors = new List<UploadError>();
        var returnedFileCount = 0;
        var filesChanged = false;

        foreach (var sourceFile in request.Updates)
        {
            ct.ThrowIfCancellationRequested();

            var file = await _backups.GetByPathName(sourceFile.PathName);

            // These values are captured before the record is updated so they reflect its previous
            // state.
            var oldSize = file?.FileSize ?? 0;
            var wasNew = file == null;
            var wasUploaded = file?.IsUploaded ?? false;

            var oldPermanentError = file?.GetPermanentError();

            if (file == null)
            {
                file = BackupFile.FromSourceFile(sourceFile);
            }
            else if (!file.UpdateIfNecessary(sourceFile, _logger))
            {
                // An unchanged record adds nothing to the tallies or error lists.
                continue;
            }

            // Manage Errors

            if (oldPermanentError != null)
            {
                // The old error counts as removed even if the same error is still present after
                // the update; it then also lands in newErrors, so the cache sees both a removal
                // and an addition.
                removedErrors.AddError(oldPermanentError);
            }

            var newPermanentError = file.GetPermanentError();
            if (newPermanentError != null)
            {
                newErrors.Add(newPermanentError);
            }

            if (!wasNew && !wasUploaded && file.IsUploaded)
            {
                // didn't really change anything from a caller's perspective - no cache change
                await _backups.UpsertAsync(file);
                returnedFileCount++;
                continue;
            }

            // New or previously uploaded files count as newly queued and add their full size, e.g.
            // an uploaded 10 MB file that changed to 12 MB adds 12 MB, while a pending file going
            // from 10 MB to 12 MB adds only the 2 MB difference.
            if (wasNew || wasUploaded)
            {
                addedOrChangedFiles++;
                sizeChange += file.FileSize ?? 0;
            }
            else
            {
                sizeChange += (file.FileSize ?? 0) - oldSize;
            }

            await _backups.UpsertAsync(file);
            filesChanged = true;
        }

        // don't send unnecessary notifications
        if (filesChanged || newErrors.Any() || removedErrors.Any() || returnedFileCount > 0)
        {
            // The cache applies the tallies and returns the notification that is published next.
            var cacheChanged = _currentUploadCache.OnFilesChanged(
                newErrors,
                removedErrors,
                addedOrChangedFiles,
                sizeChange,
                returnedFileCount);
            await _publisher.Publish(cacheChanged, ct);
        }

        // notify only on actual change
        if (filesChanged || removedErrors.Any())
        {
            _newUploadsNotifier.NotifyNewUploadsAvailable();
        }
    }
}
