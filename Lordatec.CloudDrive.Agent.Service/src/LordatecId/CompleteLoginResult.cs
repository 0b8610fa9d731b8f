/*
 * Outcome of completing a login: success, an email problem, or another error.
 */
namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public enum CompleteLoginResult
{
	Success,
	EmailAddressUndefinedOrNotVerified,
	OtherLoginError,
}
