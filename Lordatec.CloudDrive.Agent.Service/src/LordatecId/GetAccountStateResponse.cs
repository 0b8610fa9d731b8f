/*
 * Result of an account state query. Success carries the subscription status and a possibly null
 * recipient key, and Failed carries the exception message and an optional logout URL.
 */
using System.Diagnostics.CodeAnalysis;


namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public sealed class GetAccountStateResponse
    {
        /// <summary>
        /// Success is defined by a null ErrorDetails, and the attribute lets callers use
        /// SubscriptionStatus without a null check once WasSuccess is true.
        /// </summary>
        [MemberNotNullWhen(true, nameof(SubscriptionStatus))]
        public bool WasSuccess => ErrorDetails == null;

        public AgentSubscriptionStatus? SubscriptionStatus { get; init; }
        public byte[]? RecipientPublicKey { get; init; }
        public string? ErrorDetails { get; init; }

        public string? LogoutUrl { get; init; }

        public static GetAccountStateResponse Success(AgentSubscriptionStatus subscriptionStatus, byte[]? recipientKey)
        {
            return new GetAccountStateResponse { SubscriptionStatus = subscriptionStatus, RecipientPublicKey = recipientKey };
        }

        public static GetAccountStateResponse Failed(Exception e, string? url)
        {
            return new GetAccountStateResponse { ErrorDetails = e.Message, LogoutUrl = url };
        }
    }
}
