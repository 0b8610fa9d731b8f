/*
 * Result of login preparation, built only through its three factory methods. SsoUrl is set only
 * for LoginPrepared and stays null for AlreadyLoggedIn and LoginNotPrepared.
 */
namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class PrepareLoginResponse
{
    private PrepareLoginResponse(PrepareLoginResult result, string? ssoUrl = null)
    {
        this.Result = result;
        this.SsoUrl = ssoUrl;
    }

    public PrepareLoginResult Result { get; private init; }
    public string? SsoUrl { get; private init; }
    public static PrepareLoginResponse AlreadyLoggedIn() => new(PrepareLoginResult.AlreadyLoggedIn);
    public static PrepareLoginResponse LoginPrepared(string ssoUrl) => new(PrepareLoginResult.LoginPrepared, ssoUrl);
    public static PrepareLoginResponse LoginNotPrepared() => new(PrepareLoginResult.LoginNotPrepared);
}
