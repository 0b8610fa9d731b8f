/*
 * Fetches backup stats from the API. On a refresh it also clears insufficient-quota errors on
 * files that now fit into free space, publishes the removed errors through the upload cache and
 * signals that new uploads are available. Every call then feeds the stats into UploadSizeCache and
 * publishes a LowStorageNotification when the cache reports a change.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.WebContracts.Stats;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Stats;

public sealed class GetBackupStatsHandler : IRequestHandler<GetBackupStatsRequest, BackupStatsInfo>
{
    private readonly IGetBackupStats _api;
    private readonly IBackupFileRepository _backupRepository;
    private readonly CurrentUploadCache _uploadCache;
    private readonly UploadSizeCache _uploadSizeCache;
    private readonly NewUploadsNotifier _newUploadsNotifier;
    private readonly IPublisher _publisher;

    public GetBackupStatsHandler(
        IGetBackupStats api,
        IBackupFileRepository backupRepository,
        CurrentUploadCache uploadCache,
        UploadSizeCache uploadSizeCache,
        NewUploadsNotifier newUploadsNotifier,
        IPublisher publisher)
    {
        _api = api;
        _backupRepository = backupRepository;
        _uploadCache = uploadCache;
        _uploadSizeCache = uploadSizeCache;
        _newUploadsNotifier = newUploadsNotifier;
        _publisher = publisher;
    }

    public async Task<BackupStatsInfo> Handle(GetBackupStatsRequest request, CancellationToken cancellationToken)
    {
        var statsInfo = await _api.GetStatsAsync(request.Refresh, cancellationToken);

        if (request.Refresh)
        {
            var removedErrors = new List<ErrorGrouping>();
            // Free space is clamped at zero. For example, with 100 bytes available and 120 used,
            // the result is 0, so only zero-byte files qualify.
            var freeSpaceBytes = statsInfo.AvailableBytes > statsInfo.UsedBytes
                ? statsInfo.AvailableBytes - statsInfo.UsedBytes
                : 0;
            await foreach (var backupFile in _backupRepository
                               .Find(bf => bf.HasInsufficientQuotaError && bf.FileSize <= freeSpaceBytes)
                               .WithCancellation(cancellationToken))
            {
                removedErrors.AddError(backupFile.Error);
                // Each file is reset and saved on its own, so files handled before a cancellation
                // stay reset.
                backupFile.ResetInsufficientQuotaError();
                await _backupRepository.UpsertAsync(backupFile);
            }

            // Publishing and notifying happen only when at least one error was cleared.
            if (removedErrors.Count > 0)
            {
                await _publisher.Publish(_uploadCache.OnErrorsRemoved(removedErrors), cancellationToken);
                _newUploadsNotifier.NotifyNewUploadsAvailable();
            }
        }

        // Update upload size cache and publish an event if the low storage state changed
        if (_uploadSizeCache.SetStats(statsInfo.AvailableBytes, statsInfo.UsedBytes))
        {
            // SetStats also returns true on its first call, so the first stats fetch always
            // publishes this notification.
            await _publisher.Publish(new LowStorageNotification(), cancellationToken);
        }

        return statsInfo;
    }
}
