/*
 * Marks custom backups as initialized, either on request or after a successful restore. The
 * request handler sets the status to true with no restore path. The notification handler reacts to
 * restore status updates for backups that are not yet initialized. It records the restore path and
 * sets the status to true only when that path matches the backup's source path. Both handlers
 * publish CustomBackupUpdatedNotification with the backup the client returns.
 */
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;
using MediatR;
using System.IO;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Initialization;

public static class InitializeBackup
{
	public sealed class Request : IRequest
	{
		public Request(Guid backupUid)
		{
			BackupUid = backupUid;
		}

		public Guid BackupUid { get; }
	}

	public sealed class Handler : IRequestHandler<Request>, INotificationHandler<CustomRestoreStatusNotification>
	{
		private readonly IInitializeCustomBackup _client;
		private readonly IPublisher _publisher;

		public Handler(
			IInitializeCustomBackup client,
			IPublisher publisher)
		{
			_client = client;
			_publisher = publisher;
		}

		public async Task Handle(Request request, CancellationToken ct)
		{
			var backup = await _client.SetInitializationStatus(request.BackupUid, true, null, ct);

			await _publisher.Publish(new CustomBackupUpdatedNotification(backup), ct);
		}

		public async Task Handle(CustomRestoreStatusNotification notification, CancellationToken ct)
		{
			var backup = notification.Backup;
			var status = notification.Status;

			// Returns when the backup is already initialized, or when the status is null or not
			// succeeded.
			if (backup.IsInitialized || status?.Succeeded != true) { return; }

			string restorePath = status.TargetPath;

			bool backupIsInitialized = Framework.Common.FileAccess.PathStringExtension.IsSamePath(restorePath, backup.SourcePath);
			backup = await _client.SetInitializationStatus(backup.Uid, backupIsInitialized, restorePath, ct);

			await _publisher.Publish(new CustomBackupUpdatedNotification(backup), ct);
		}
	}

	public interface IInitializeCustomBackup
	{
		Task<CustomBackupInfo> SetInitializationStatus(Guid backupUid, bool isInitialized, string? restorePath, CancellationToken ct);
	}
}
