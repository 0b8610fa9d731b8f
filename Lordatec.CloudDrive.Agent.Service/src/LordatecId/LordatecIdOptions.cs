/*
 * Settings bound from the "LordatecId" configuration section, whose key Section holds.
 */
namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class LordatecIdOptions
{
    public const string Section = "LordatecId";

    public required string AccountParams { get; init; }

    public required string ClientId { get; init; } = "YOUR_CLIENT_ID";

    /// <summary>
    /// Not required, so when the section omits it, the value BuildConfiguration returns for
    /// "LordatecId:ClientSecret" remains.
    /// </summary>
    public string ClientSecret { get; init; } = BuildConfiguration.Get("LordatecId:ClientSecret");

    public required string Url { get; init; }

    public required string Params { get; init; }
}
