/*
 * Bit flags naming why an agent's authorization was refused, so one value can carry several causes
 * at once.
 */
namespace Lordatec.CloudDrive.WebContracts.AgentAuthorization;

/// <summary>
/// Each member is its own single bit, so causes combine with | and are tested with &amp;; for
/// example EmailMissing | AgentQuotaExceeded is 4 + 512 = 516.
/// </summary>
[Flags]
public enum AuthorizationFailureCause : int
{
	AccountIdMissing                    = 0b_0000_0001,
    SessionIdMissing                    = 0b_0000_0010,
    EmailMissing                        = 0b_0000_0100,
    NotProvisionedForAccount            = 0b_0000_1000,
    SubscriptionIsInactive              = 0b_0001_0000,
    AgentVersionIncompatible            = 0b_0010_0000,
    AccessTokenInvalid                  = 0b_0100_0000,
    AccountInvalid                      = 0b_1000_0000,
    /// <summary>
    /// From here the values go past the low byte: 256, 512 and 1024.
    /// </summary>
    TrialPeriodExpired                  = 0b_0001_0000_0000,
    AgentQuotaExceeded                  = 0b_0010_0000_0000,
    CloudAgentSubscriptionInvalid       = 0b_0100_0000_0000,
}
