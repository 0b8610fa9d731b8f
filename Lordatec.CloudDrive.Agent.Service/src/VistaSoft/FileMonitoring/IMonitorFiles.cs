using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring;

/// <summary>
/// A watched source of VistaSoft files: a directory or a single file.
/// </summary>
public interface IMonitorFiles
{
    string FullPath { get; }

    IEnumerable<VistaSoftSourceFile> EnumerateFiles(CancellationToken ct);

    bool TryGetFile(string pathName, [NotNullWhen(true)] out VistaSoftSourceFile? file);

    void EnableMonitoring(bool enable);
}
