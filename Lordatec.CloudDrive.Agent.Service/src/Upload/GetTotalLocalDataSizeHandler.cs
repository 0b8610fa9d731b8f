/*
 * MediatR handler returning the total size of backupable local data; the size is computed
 * synchronously and wrapped in an already completed task.
 */
using Lordatec.Framework;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

[UsedImplicitly]
public sealed class GetTotalLocalDataSizeHandler : IRequestHandler<GetTotalLocalDataSizeRequest, long>
{
   private readonly IGetBackupableDataSize _getBackupableDataSize;

   public GetTotalLocalDataSizeHandler(IGetBackupableDataSize getBackupableDataSize)
   {
      _getBackupableDataSize = getBackupableDataSize;
   }

   public Task<long> Handle(GetTotalLocalDataSizeRequest request, CancellationToken cancellationToken)
   {
      // The cancellation token is passed on, so the computation can observe cancellation.
      long total = _getBackupableDataSize.GetDataSize(cancellationToken);

      return Task.FromResult(total);
   }
}
