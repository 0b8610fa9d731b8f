/*
 * Holds init-only settings for one watched directory: its path, an identifier, a file-path matcher
 * and a protection flag.
 */
using Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

public sealed class MonitoredDirectoryParams
{
    public required string Path { get; init; }
    public required string DirectoryId { get; init; }
    public required FilePathMatcher FilePathMatcher { get; init; }
    public required bool UseProtection { get; init; }
}
