/*
 * Outcome of preparing a login: already logged in, prepared, or not prepared.
 */
using Lordatec.Framework.Presentation;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public enum PrepareLoginResult
{
	AlreadyLoggedIn,
	LoginPrepared,
	LoginNotPrepared,
}
