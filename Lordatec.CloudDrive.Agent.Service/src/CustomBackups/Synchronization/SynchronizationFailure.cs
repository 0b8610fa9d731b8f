/*
 * A persisted record of why one backup's synchronization failed. It is stored as a document whose
 * Id is the backup UID string, so each backup holds at most one failure. The regular Create checks
 * that the errors belong to the backup and include one that is not SynchronizationMissedError,
 * then sets FailedAt to the current time. The second Create records a missed synchronization with
 * no start or failure time.
 */
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;
using Lordatec.CloudDrive.Common.Documents;
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

public sealed class SynchronizationFailure : IDocument
{
    /// <summary>
    /// Private, so that records are built only through the Create factories or the parameterless
    /// constructor. It rejects an empty GUID and copies the errors into a new list.
    /// </summary>
    [SetsRequiredMembers]
    private SynchronizationFailure(Guid backupUid, DateTime? startedAt, DateTime? failedAt, IEnumerable<CustomBackupError> errors)
    {
        Check.ArgumentNotEmptyGuid(backupUid, nameof(backupUid));
        BackupUid = backupUid;
        StartedAt = startedAt;
        FailedAt = failedAt;
        Errors = errors.ToList();        
    }

    [UsedImplicitly]
    public SynchronizationFailure()
    {
    }

    public static SynchronizationFailure Create(Guid backupUid, DateTime startedAt, IReadOnlyList<CustomBackupError> errors)
    {
        // For example, an empty list fails this check, and so does a list that holds only
        // SynchronizationMissedError items.
        Check.Argument(errors.Any(error => error is not SynchronizationMissedError), "At least one synchronization error is required");
        Check.Argument(errors.All(error => error.BackupUid == backupUid), "Some errors mismatch the backup UID for the failure");
        return new SynchronizationFailure(backupUid, startedAt, SystemTime.Now(), errors);
    }

    /// <summary>
    /// Special factory for missed synchronization report
    /// </summary>
    public static SynchronizationFailure Create(Guid backupUid, SynchronizationMissedError synchronizationMissedError)
    {
        Check.Argument(backupUid == synchronizationMissedError.BackupUid, "error mismatch the backup UID for the failure");
        return new SynchronizationFailure(backupUid, null, null,
            new[]
            {
                synchronizationMissedError
            });
    }

    public string Id => BackupUid.ToString();
    public required Guid BackupUid { get; [UsedImplicitly] init; }
    public required DateTime? StartedAt { get; [UsedImplicitly] init; }
    public required DateTime? FailedAt { get; [UsedImplicitly] init; }
    public required List<CustomBackupError> Errors { get; [UsedImplicitly] init; }
}
