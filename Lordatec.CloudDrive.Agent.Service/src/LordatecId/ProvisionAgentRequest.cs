/*
 * Request to provision the agent; if provisioning throws, IndexUri is passed to logout
 * preparation.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class ProvisionAgentRequest : IRequest<ProvisionAgentResponse>
{
    public required string IndexUri { get; init; }
}
