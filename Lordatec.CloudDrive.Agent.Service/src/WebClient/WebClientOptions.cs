/*
 * Base-URL settings for the outgoing clients; null means the setting is not configured.
 */
namespace Lordatec.CloudDrive.Agent.Service.WebClient;

public sealed class WebClientOptions
{
    public const string WebClient = "WebClient";

    public string? ProvisionUrl { get; set; }

    public string? BackupUrl { get; set; }
}
