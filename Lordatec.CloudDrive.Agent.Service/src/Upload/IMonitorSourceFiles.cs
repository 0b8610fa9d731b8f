namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// The watched source files: all of them for a scan, and their monitoring switched on or off.
/// </summary>
public interface IMonitorSourceFiles
{
    IEnumerable<SourceFile> EnumerateAllFiles(CancellationToken ct);

    void EnableFileMonitoring(bool enable);
}
