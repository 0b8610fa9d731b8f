namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class LordatecPayOptions
{
    public const string Section = "LordatecPay";

    /// <summary>
    /// Base URL bound from the LordatecPay configuration section.
    /// </summary>
    public required string Url { get; init; }
}
