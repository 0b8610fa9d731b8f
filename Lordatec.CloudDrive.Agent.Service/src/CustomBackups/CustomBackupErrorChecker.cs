using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.CloudDrive.Common.Documents;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

/// <summary>
/// Tells whether any custom backup has a stored synchronization failure, or is damaged or not
/// initialized.
/// </summary>
public sealed class CustomBackupErrorChecker(IRepository<SynchronizationFailure> failures, CustomBackupRepository backups)
{
    public async Task<bool> HasErrors()
    {
        return backups.AnyBackupCorruptedOrUninitialized() || await failures.Find().AnyAsync();
    }
}
