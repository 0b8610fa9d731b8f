/*
 * Abstracts the remote provisioning calls: reading the account state, provisioning with a public
 * key, local data UID and version, and deprovisioning.
 */
using Lordatec.CloudDrive.Agent.Service.Application;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

/// <summary>
/// Defines operations that modify the provisioning state.
/// </summary>
public interface IProvisioningApi
{
	/// <summary>
	/// The encryption key is nullable and can be absent from the result.
	/// </summary>
	Task<(AgentSubscriptionStatus subscriptionStatus, byte[]? encryptionKey)> GetAccountStateAsync(CancellationToken cancellationToken);

	Task<ProvisionAgentResult> ProvisionAsync(byte[] recipientPublicKey, Guid localVistaSoftDataUid, Version localVistaSoftVersion, CancellationToken cancellationToken);

	Task DeprovisionAsync(CancellationToken ct);
}
