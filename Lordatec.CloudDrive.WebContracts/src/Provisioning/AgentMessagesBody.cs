/*
 * Batch of agent messages, each one a text with a creation time and its offset.
 */
namespace Lordatec.CloudDrive.WebContracts.Provisioning;

public sealed class AgentMessagesBody
{
	public required AgentMessage[] Messages { get; init; }
}

public sealed record AgentMessage(string Content, DateTimeOffset CreatedOn);
