using Lordatec.CloudDrive.WebContracts.Stats;

namespace Lordatec.CloudDrive.Agent.Service.Stats;

/// <summary>
/// The storage figures of the account from the cloud; refresh makes the cloud count them anew.
/// </summary>
public interface IGetBackupStats
{
    Task<BackupStatsInfo> GetStatsAsync(bool refresh, CancellationToken cancellationToken);
}
