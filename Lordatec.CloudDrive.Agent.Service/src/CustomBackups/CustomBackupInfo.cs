using Lordatec.CloudDrive.Agent.Service.Cryptography;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

/// <summary>
/// The settings and state of a third-party (custom) backup of a folder, as the cloud keeps them
/// (CustomBackupReply), with its times in local time and its password decoded from JSON.
/// </summary>
public sealed record CustomBackupInfo
{
    public required Guid Uid { get; init; }
    public required string Name { get; init; }
    public required string SourcePath { get; init; }
    public string? ExcludeFilters { get; init; }
    public required TimeOnly ScheduledTime { get; init; }
    public long TotalSize { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime? LastSynchronizedAt { get; init; }
    public required EncryptedPassword Password { get; init; }
    public bool IsInitialized { get; init; }
    public bool IsCorrupted { get; init; }

    /// <summary>
    /// Set while the backup is not initialized and a restore of its data was found at this path.
    /// </summary>
    public string? RestorePath { get; init; }
}
