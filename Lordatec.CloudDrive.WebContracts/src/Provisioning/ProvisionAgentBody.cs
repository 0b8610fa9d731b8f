/*
 * What an agent sends to be provisioned: its public key, plus the Guid and version of its local
 * data.
 */
namespace Lordatec.CloudDrive.WebContracts.Provisioning;

public sealed class ProvisionAgentBody
{
	public required string RecipientPublicKey { get; init; }

	public required Guid LocalVistaSoftDataUid { get; init; }

	public required string LocalVistaSoftVersion { get; init; }
}
