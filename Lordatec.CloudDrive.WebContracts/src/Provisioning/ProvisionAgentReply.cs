/*
 * Server-side data Guid and version for the agent; the version may be null.
 */
namespace Lordatec.CloudDrive.WebContracts.Provisioning;

public sealed class ProvisionAgentReply
{
	public required Guid VistaSoftDataUid { get; init; }
	public required string? VistaSoftVersion { get; init; }
}
