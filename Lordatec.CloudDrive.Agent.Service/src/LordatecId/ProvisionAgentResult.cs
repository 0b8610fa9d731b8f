/*
 * Result of the provisioning API call. Success sets Active status together with the VistaSoft data
 * id and version. SubscriptionFailure takes any non-Active status plus optional error text, and
 * OtherFailure uses status None. Success is judged from the subscription status alone, never from
 * ErrorDetails.
 */
using System.Diagnostics.CodeAnalysis;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class ProvisionAgentResult
{
    public ProvisionAgentResult(
        Guid? vistaSoftDataUid,
        Version? vistaSoftVersion,
        AgentSubscriptionStatus subscriptionStatus,
        string? errorDetails = null)
    {
        this.VistaSoftDataUid = vistaSoftDataUid;
        this.VistaSoftVersion = vistaSoftVersion;
        this.ErrorDetails = errorDetails;
        this.SubscriptionStatus = subscriptionStatus;
    }

    public Guid? VistaSoftDataUid { get; }
    public Version? VistaSoftVersion { get; }
    public string? ErrorDetails { get; }
    public AgentSubscriptionStatus SubscriptionStatus { get; }

    /// <summary>
    /// Only the Success factory pairs Active with both VistaSoft values, which is what this
    /// attribute relies on.
    /// </summary>
    [MemberNotNullWhen(true, nameof(VistaSoftDataUid), nameof(VistaSoftVersion))]
    public bool WasSuccess => this.SubscriptionStatus is AgentSubscriptionStatus.Active;

    public static ProvisionAgentResult Success(Guid vistaSoftDataUid, Version vistaSoftVersion) =>
        new(vistaSoftDataUid, vistaSoftVersion, AgentSubscriptionStatus.Active);

    public static ProvisionAgentResult SubscriptionFailure(
        AgentSubscriptionStatus subscriptionStatus,
        string? errorDetails = null)
    {
        Check.Argument(subscriptionStatus is not AgentSubscriptionStatus.Active, "Subscription failure required");
        return new(null, null, subscriptionStatus, errorDetails);
    }

    /// <summary>
    /// None counts as non-Active, so ProvisionAgentHandler treats an OtherFailure without error
    /// text as a subscription failure.
    /// </summary>
    public static ProvisionAgentResult OtherFailure(string? errorDetails = null) => new(
        null,
        null,
        AgentSubscriptionStatus.None,
        errorDetails);
}
