/*
 * Outcome of a login completion; Result is required, and the error fields carry OIDC details for
 * OtherLoginError.
 */
using System;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public class CompleteLoginResponse
{
    public required CompleteLoginResult Result { get; init; }

    public string? Error { get; init; }

    public string? ErrorDescription { get; init; }

    public string? LogoutUrl { get; init; }

    public Exception? Exception { get; init; }
}
