namespace Lordatec.CloudDrive.WebContracts.Provisioning;

/// <summary>
/// Values are implicitly 0, 1 and 2; Unknown differs from None because a subscription is linked.
/// </summary>
public enum SubscriptionStatus
{
    /// <summary>
    /// No FastSpring subscription is associated with the account.
    /// </summary>
    None,
    
    /// <summary>
    /// An active FastSpring subscription is associated with the account. 
    /// </summary>
    Active,
    
    /// <summary>
    /// The FastSpring subscription is associated with the account, but its status is unknown.
    /// </summary>
    Unknown
}

public sealed class AccountStateReply
{
    public required string EncryptionKey { get; init; }
    public required SubscriptionStatus SubscriptionStatus { get; init; }
}
