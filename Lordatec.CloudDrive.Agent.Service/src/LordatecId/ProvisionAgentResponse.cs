/*
 * Provisioning outcome handed to the caller, created only through its factories. Success carries
 * Active status. The two Failed overloads carry an error message and a logout URL that may be
 * null. SubscriptionFailure carries a non-Active status and no error.
 */
using System.Diagnostics.CodeAnalysis;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public class ProvisionAgentResponse
{
    private ProvisionAgentResponse() { }

    public required string? ErrorDetails { get; init; }
    public required string? LogoutUrl { get; init; }

    /// <summary>
    /// True whenever ErrorDetails is null, which covers both Success and SubscriptionFailure. In
    /// both cases SubscriptionStatus is set, so callers tell them apart by checking whether it is
    /// Active.
    /// </summary>
    [MemberNotNullWhen(true, nameof(SubscriptionStatus))]
    public bool WasSuccess => this.ErrorDetails is null;
    public required AgentSubscriptionStatus? SubscriptionStatus { get; init; }

    public static ProvisionAgentResponse Success() => new()
    {
        SubscriptionStatus = AgentSubscriptionStatus.Active,
        ErrorDetails = null,
        LogoutUrl = null
    };

    public static ProvisionAgentResponse Failed(Exception e, string url) => new()
    {
        SubscriptionStatus = null,
        ErrorDetails = e.Message,
        LogoutUrl = url
    };

    public static ProvisionAgentResponse Failed(string errorDetails, string? url) => new()
    {
        SubscriptionStatus = null,
        ErrorDetails = errorDetails,
        LogoutUrl = url
    };

    public static ProvisionAgentResponse SubscriptionFailure(AgentSubscriptionStatus subscriptionStatus)
    {
        Check.Argument(subscriptionStatus is not AgentSubscriptionStatus.Active, "Failed subscription status required");

        return new()
        {
            SubscriptionStatus = subscriptionStatus,
            ErrorDetails = null,
            LogoutUrl = null
        };
    }
}
