/*
 * Holds a backup path with its total used bytes and file count.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public sealed class CustomBackupStatsInfo
{
    public required string Path { get; init; }
    public required long UsedBytes { get; init; }
    public required long FileCount { get; init; }
}
