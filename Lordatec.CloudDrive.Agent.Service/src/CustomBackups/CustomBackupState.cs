/*
 * Bundles a backup's stored info with its latest synchronization failure and progress, either of
 * which may be null.
 */
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

public sealed record CustomBackupState
{
    public Guid Uid => Info.Uid;

    public required CustomBackupInfo Info { get; init; }
        
    public required SynchronizationFailure? SynchronizationFailure { get; init; }
    public required SynchronizationProgress? SynchronizationProgress { get; init; }
}
