/*
 * Sends an edited custom backup to its client and publishes CustomBackupUpdatedNotification with
 * the backup the client returns. Subscribers therefore receive the stored state rather than the
 * submitted one.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public static class UpdateBackup
{
	public sealed class Request : IRequest
	{
		public Request(CustomBackupInfo backup)
		{
			Backup = backup;
		}

		public CustomBackupInfo Backup { get; }
	}

	public sealed class Handler : IRequestHandler<Request>
	{
		private readonly IUpdateCustomBackup _client;
		private readonly IPublisher _publisher;

		public Handler(
			IUpdateCustomBackup client,
			IPublisher publisher)
		{
			_client = client;
			_publisher = publisher;
		}

		public async Task Handle(Request request, CancellationToken ct)
		{
			var backup = request.Backup;

			// The request's object is replaced, so the notification carries only the client's
			// result.
			backup = await _client.UpdateBackup(backup, ct);

			await _publisher.Publish(new CustomBackupUpdatedNotification(backup), ct);
		}
	}

	public interface IUpdateCustomBackup
	{
		Task<CustomBackupInfo> UpdateBackup(CustomBackupInfo backup, CancellationToken ct);
	}
}
