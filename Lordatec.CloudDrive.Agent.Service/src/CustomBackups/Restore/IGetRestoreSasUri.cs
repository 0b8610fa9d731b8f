/*
 * Abstracts obtaining a SAS URI for one backup, for statistics or for a restore.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public interface IGetRestoreSasUri
{
	Task<Uri> GetRestoreSasUri(Guid backupUid, Purpose purpose, CancellationToken ct);

	public enum Purpose
	{
		StatisticsDatabase,
		Restore,
	}
}
