/*
 * Published by Handler right after it has upserted the failure to the repository.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

public sealed class SynchronizationFailedNotification : INotification
{
    public required SynchronizationFailure Failure { get; init; }
}
