/*
 * Parameterless MediatR request answered by GetSetupStatusHandler with the current setup status.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public sealed class GetSetupStatusRequest : IRequest<GetSetupStatusResponse>
{
}
