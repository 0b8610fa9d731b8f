using System.Diagnostics.CodeAnalysis;
using Lordatec.CloudDrive.Agent.Service.BackupErrors;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

/// <summary>
/// An error of a custom backup; it keeps the backup as it was when the error occurred.
/// </summary>
public abstract class CustomBackupError : BackupErrorBase
{
    [SetsRequiredMembers]
    protected CustomBackupError(CustomBackupInfo backup)
    {
        Info = backup;
    }

    /// <summary>
    /// Used for deserialization. Required members come from the store.
    /// </summary>
    protected CustomBackupError()
    {
    }

    public required CustomBackupInfo Info { get; init; }

    public Guid BackupUid => Info.Uid;
}
