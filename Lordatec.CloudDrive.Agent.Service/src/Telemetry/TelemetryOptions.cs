namespace Lordatec.CloudDrive.Agent.Service.Telemetry;

public sealed class TelemetryOptions
{
    /// <summary>
    /// Name of the configuration section bound to these options.
    /// </summary>
    public const string Telemetry = "Telemetry";
    
    /// <summary>
    /// OpenTelemetry wird nur benutzt, wenn es explizit konfiguriert ist.
    /// </summary>
    public bool IsTelemetryEnabled { get; set; }
}
