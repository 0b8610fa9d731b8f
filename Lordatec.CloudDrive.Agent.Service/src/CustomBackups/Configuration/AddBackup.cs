/*
 * Creates a new custom backup through a MediatR request. The handler assigns a fresh GUID,
 * generates a password into a SecureString and encrypts it with that GUID. It then sends the
 * settings and the encrypted password to the IAddCustomBackup client. The client returns the
 * stored backup and a blob container SAS URI, which are used to initialize local storage. Only
 * after that is CustomBackupAddedNotification published, so subscribers see a backup whose storage
 * has already been set up.
 */
using Lordatec.CloudDrive.Agent.Service.Stats;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public static class AddBackup
{
	public sealed class Request : IRequest
	{
		public Request(
			string backupName,
			string sourcePath,
			string excludeFilters,
			TimeOnly scheduledTime)
		{
			BackupName = backupName;
			SourcePath = sourcePath;
			ExcludeFilters = excludeFilters;
			ScheduledTime = scheduledTime;
		}

		public string BackupName { get; }
		public string SourcePath { get; }
		public string ExcludeFilters { get; }
		public TimeOnly ScheduledTime { get; }
	}

	public sealed class Handler : IRequestHandler<Request>
	{
		private readonly PasswordEncryption _passwordEncryption;
		private readonly IAddCustomBackup _client;
		private readonly CustomBackupStorage _storage;
		private readonly IPublisher _publisher;

		public Handler(
			PasswordEncryption passwordEncryption,
			IAddCustomBackup client,
			CustomBackupStorage storage,
			IPublisher publisher)
		{
			_passwordEncryption = passwordEncryption;
			_client = client;
			_storage = storage;
			_publisher = publisher;
		}

		public async Task Handle(Request request, CancellationToken ct)
		{
			var backupUid = Guid.NewGuid();

			// The using declaration disposes the SecureString when Handle exits, which is after
			// the password has been encrypted.
			using var securePassword = new System.Security.SecureString();
			Cryptography.PasswordGenerator.GenerateSecurePassword(securePassword, 16);

			var encryptedPassword = _passwordEncryption.EncryptPassword(securePassword, backupUid);

			var (backup, storageUri) = await _client.AddBackupAsync(
				backupUid,
				request.BackupName,
				request.SourcePath,
				request.ExcludeFilters,
				request.ScheduledTime,
				encryptedPassword,
				ct);

			// Uses the password on the returned backup, not the generated SecureString.
			await _storage.InitializeAsync(backup.Uid, backup.Password, storageUri, ct);

			await _publisher.Publish(new CustomBackupAddedNotification { Backup = backup }, ct);
		}
	}

	public interface IAddCustomBackup
	{
		Task<(CustomBackupInfo Backup, Uri BlobContainerSasUri)> AddBackupAsync(Guid backupUid, string backupName, string sourcePath, string excludeFilters, TimeOnly scheduledTime, Cryptography.EncryptedPassword password, CancellationToken ct);
	}
}
