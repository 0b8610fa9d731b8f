using System.Security;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;

/// <summary>
/// Initializes an existing backup, the databases on cloud site are recreated
/// </summary>
public sealed class ReinitializeBackup
{
	private readonly CustomBackupStorage _storage;
	private readonly PasswordEncryption _passwordEncryption;
	private readonly IResetCustomBackup _client;
	private readonly IServiceScopeFactory _scopes;

	/// <summary>
	/// Creates an instance of this service.
	/// </summary>
	public ReinitializeBackup
	(
		CustomBackupStorage storage,
		PasswordEncryption passwordEncryption,
		IResetCustomBackup client,
		IServiceScopeFactory scopes
	)
	{
		_storage = storage;
		_passwordEncryption = passwordEncryption;
		_client = client;
		_scopes = scopes;
	}

	/// <summary>
	/// Reinitializes a backup by recreating the database at cloud site.
	/// </summary>
	public async Task<CustomBackupInfo> Reinitialize(CustomBackupInfo backup, CancellationToken ct)
	{
		// The old id is captured before any call because the cloud reset needs it to find the
		// backup being replaced, and the notification reports it as OldBackupUid.
		var oldBackupUid = backup.Uid;
		var newBackupUid = Guid.NewGuid();
		var securePassword = new SecureString();
		EncryptedPassword newPassword;
		CustomBackupInfo newBackup;
		try
		{
			// The password is bound to the backup id, so it must be decrypted with the old id and
			// re-encrypted with the new one; reusing the stored value would pair it with the wrong
			// id.
			_passwordEncryption.DecryptPassword(backup.Password, backup.Uid, securePassword);
			newPassword = _passwordEncryption.EncryptPassword(securePassword, newBackupUid);

			Uri storageUrl;
			(newBackup, storageUrl) = await _client.ResetBackup(oldBackupUid, newBackupUid, newPassword, ct);
			// Local storage is initialized only after the cloud reset succeeds, since the storage
			// URL comes from that call; if the reset throws, nothing local changes and no
			// notification is published.
			await _storage.InitializeAsync(newBackupUid, newPassword, storageUrl, ct);

			await _scopes.PublishAsync(
				new CustomBackupReinitializedNotification(newBackup, oldBackupUid: oldBackupUid), 
				ct);
		}
		finally
		{
			// Runs on success and failure alike so the clear-text password does not outlive this
			// call.
			securePassword?.Dispose();
		}


		return newBackup;
	}

	/// <summary>
	/// Contract for a service which resets the cloud backup.
	/// </summary>
	public interface IResetCustomBackup
	{
		/// <summary>
		/// Resets the backup on cloud site.
		/// </summary>
		Task<(CustomBackupInfo Backup, Uri BlobContainerSasUri)> ResetBackup(Guid backupUid, Guid newBackupUid, EncryptedPassword newPassword, CancellationToken ct);
	}
}
