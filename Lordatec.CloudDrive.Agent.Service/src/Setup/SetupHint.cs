namespace Lordatec.CloudDrive.Agent.Service.Setup;

/// <summary>
/// Recommendations shown on the dashboard; they don't stop setup.
/// </summary>
[Flags]
public enum SetupHint
{
    None = 0,
    ShouldEncryptVistaSoft = 1,
}
