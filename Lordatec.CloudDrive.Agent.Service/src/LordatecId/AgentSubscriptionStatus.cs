/*
 * Subscription status of the agent: none, active, or not known.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public enum AgentSubscriptionStatus
{
	None,
	Active,
	Unknown,
}
