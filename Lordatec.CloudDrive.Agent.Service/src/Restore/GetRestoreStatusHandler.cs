/*
 * Answers a status query by loading the restore record under key "1" and converting it with
 * RestoreStatus.From. It returns null when no such record exists.
 */
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Common.Documents;

using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

public sealed class GetRestoreStatusHandler(IRepository<ActiveRestore> restores) : IRequestHandler<GetRestoreStatusRequest, RestoreStatus>
{
    public async Task<RestoreStatus> Handle(GetRestoreStatusRequest request, CancellationToken cancellationToken)
    {
        var restore = await restores.GetAsync("1");

        return restore == null ? null : RestoreStatus.From(restore);
    }
}
