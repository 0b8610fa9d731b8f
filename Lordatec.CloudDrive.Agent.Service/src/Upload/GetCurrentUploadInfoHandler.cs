/*
 * MediatR handler that returns the current upload state, the grouped errors and the pause flag. On
 * the first call the shared cache is filled from the backup repository's pending file count, byte
 * total, total file count and grouped errors; later calls only read the cache. Invalid paths are
 * merged into a copy of the cached error list on every call, so they never enter the cached list.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
///    Queries upload status information.
/// </summary>
public sealed class GetCurrentUploadInfoHandler
   : IRequestHandler<GetCurrentUploadInfoRequest, GetCurrentUploadInfoResponse>
{
   private readonly IProvideInvalidPaths _invalidPathProvider;
   private readonly CurrentUploadCache _uploadCache;
   private readonly UploadLoopPause _loopPause;
   private readonly IBackupFileRepository _backups;

   public GetCurrentUploadInfoHandler(IBackupFileRepository backups,
      IProvideInvalidPaths invalidPathProvider,
      CurrentUploadCache uploadCache,
      UploadLoopPause loopPause)
   {
      _backups = backups;
      _invalidPathProvider = invalidPathProvider;
      _uploadCache = uploadCache;
      _loopPause = loopPause;
   }

   public async Task<GetCurrentUploadInfoResponse> Handle(
      GetCurrentUploadInfoRequest request,
      CancellationToken cancellationToken)
   {
      // Null means the cache has not been initialized yet.
      CurrentUploadCacheContent? uploadCacheContent = _uploadCache.GetInitializedCache();
      if (uploadCacheContent is null)
      {
         (int pendingUploads, long bytesToUpload, int totalFileCount) = await _backups.GetCountAndSizeOfFilesToUploadAsync();
         var errors = await _backups.GetErrorsGroupedByTypeAsync();
         uploadCacheContent = _uploadCache.Initialize(errors, pendingUploads, bytesToUpload, totalFileCount);
      }

      var errorsForDisplay = new List<ErrorGrouping>(uploadCacheContent.Errors);
      // Invalid paths are fetched fresh on each call, so changes to them show up without
      // reinitializing the cache.
      errorsForDisplay.AddErrors(_invalidPathProvider.GetInvalidPaths());

      var result = new GetCurrentUploadInfoResponse
      {
         UploadState = uploadCacheContent.UploadState,
         Errors = errorsForDisplay,
         IsPaused = _loopPause.IsPaused
      };

      return result;
   }
}
