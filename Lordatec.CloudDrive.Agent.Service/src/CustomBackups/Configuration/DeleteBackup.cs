/*
 * Deletes a custom backup through its client and then publishes two notifications. The first is an
 * upload-cache change carrying the backup's total size as a negative byte count. The second is a
 * deletion notice carrying the backup's UID. If the delete call throws, neither notification is
 * sent.
 */
using Lordatec.CloudDrive.Agent.Service.Stats;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public static class DeleteBackup
{
	public sealed class Request : IRequest
	{
		public required CustomBackupInfo Backup { get; init; }
	}

	public sealed class Handler : IRequestHandler<Request>
	{
		private readonly IDeleteCustomBackup _client;
		private readonly IPublisher _publisher;

		public Handler(IDeleteCustomBackup client, IPublisher publisher)
		{
			_client = client;
			_publisher = publisher;
		}

		public async Task Handle(Request request, CancellationToken cancellationToken)
		{
			var backupUid = request.Backup.Uid;

			await _client.DeleteBackupAsync(backupUid, cancellationToken);

			// For example, a backup of 5000 bytes yields BytesAdded = -5000.
			await _publisher.Publish(
				new UploadCacheChangedNotification { BytesAdded = -request.Backup.TotalSize },
				cancellationToken);
			await _publisher.Publish(new CustomBackupDeletedNotification { BackupUid = backupUid }, cancellationToken);
		}
	}

	public interface IDeleteCustomBackup
	{
		Task DeleteBackupAsync(Guid backupUid, CancellationToken ct);
	}
}
