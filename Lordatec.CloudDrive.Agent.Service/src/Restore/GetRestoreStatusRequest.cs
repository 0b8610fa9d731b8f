/*
 * MediatR query for the current RestoreStatus, which is null when no restore record exists.
 */
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;

using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

public sealed class GetRestoreStatusRequest : IRequest<RestoreStatus>
{
}
