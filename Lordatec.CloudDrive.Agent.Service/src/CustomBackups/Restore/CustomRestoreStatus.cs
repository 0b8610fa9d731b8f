using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

/// <summary>
/// Represents the status of a running restore operation for a custom backup.
/// </summary>
public sealed record CustomRestoreStatus
{
    /// <summary>
    /// Gets the unique identifier of the backup entry.
    /// </summary>
    public required Guid BackupUid { get; init; }

    /// <summary>
    /// Gets the progress of the restore as an absolute value between 0 and 1. Is NULL before the completion
    /// of the initial analysis or if <see cref="IsFinished"/> is true.
    /// </summary>
    public required double? Progress { get; init; }

    /// <summary>
    /// Gets the file system path to which the backup is restored.
    /// </summary>
    public required string TargetPath { get; init; }

    /// <summary>
    /// Gets the file system path to the report file generated with the result information.
    /// </summary>
    public required string? ReportFilePath { get; init; }

    /// <summary>
    /// Gets a value indicating whether an error occurred during the restore.
    /// </summary>
    public required bool HasError { get; init; }

    /// <summary>
    /// Gets a value indicating whether the restore is finished.
    /// </summary>
    [MemberNotNullWhen(true, nameof(ReportFilePath))]
    public required bool IsFinished { get; init; }

    /// <summary>
    /// Gets a value indicating whether the restore is canceled.
    /// </summary>
    public required bool IsCanceled { get; init; }

    /// <summary>
    /// Gets a value indicating whether the restore finished as expected.
    /// </summary>
    public bool Succeeded => IsFinished && !HasError && !IsCanceled;

    /// <summary>
    /// Gets a value indicating whether cancellation of the restore operation is allowed.
    /// </summary>
    public bool CanCancel => !IsFinished && !IsCanceled;
}
