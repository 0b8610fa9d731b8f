namespace Lordatec.CloudDrive.WebContracts.Provisioning;

/// <summary>
/// Members are numbered implicitly from zero, so reordering them changes the meaning of any stored
/// or sent value.
/// </summary>
public enum SubscriptionErrorKind
{
	SubscriptionInfoMissing,
	SubscriptionIsInactive
}

/// <summary>
/// Represents an error response returned from the provisioning endpoints if the backup cannot be stored in the cloud.
/// </summary>
public sealed class SubscriptionError
{
	public SubscriptionError(SubscriptionErrorKind kind)
		=> Kind = kind;

	/// <summary>
	/// Get-only, so the kind is fixed once the error is constructed.
	/// </summary>
	public SubscriptionErrorKind Kind { get; }

	public static SubscriptionError SubscriptionInfoMissing()
		=> new(SubscriptionErrorKind.SubscriptionInfoMissing);

	public static SubscriptionError SubscriptionIsInactive()
		=> new(SubscriptionErrorKind.SubscriptionIsInactive);
}
