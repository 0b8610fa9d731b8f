/*
 * Runs each cloud backup operation on a stored encrypted password and a storage URI, and delegates
 * the real work to an IBackupRepository. Each operation first decrypts the password into a
 * SecureString with the backup's uid and splits the SAS URI into a Location, then passes both to
 * the repository. Synchronize and restore wrap the caller's progress callback in a throttle that
 * the repository calls instead. Restore runs the repository's integrity check before anything is
 * restored. The awaiting operations dispose the password in a finally block after the repository
 * call.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Destinations;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

/// <summary>
/// The class holds no state of its own beyond its two injected collaborators, so each call decrypts
/// the password again and parses the URI again.
/// </summary>
public sealed class CustomBackupStorage
{
    /// <summary>
    /// We need this buffer to allow cloud backup versioning
    /// while writing a new chunk to a new backup
    /// s. <see cref="CustomBackupAdapter"/>.
    /// </summary>
    public const double MaxBackupToRestoreSizeRatio = 1.05D;

	private readonly PasswordEncryption _passwordEncryption;
    private readonly IBackupRepository _repository;

	public CustomBackupStorage(PasswordEncryption passwordEncryption, IBackupRepository repository)
	{
		_passwordEncryption = passwordEncryption;
		_repository = repository;
	}

	/// <summary>
	/// The backup uid must be the same one that was used when the password was encrypted, because
	/// PasswordEncryption uses it as the key-derivation salt.
	/// </summary>
	public Task InitializeAsync(Guid backupUid, EncryptedPassword encryptedPassword, Uri storageUri, CancellationToken ct)
	{
		using var securePassword = new SecureString();
		_passwordEncryption.DecryptPassword(encryptedPassword, backupUid, securePassword);

		Location location = ParseSasUri(storageUri);
        return _repository.InitializeAsync(securePassword, location, ct);
	}

    /// <summary>
    /// Returns the byte count reported by the repository. With dryRun the reported stage is
    /// Preparing instead of Synchronizing.
    /// </summary>
    public async Task<long> SynchronizeAsync(
        CustomBackupInfo backup,
        Uri sasUri,
        Action<SynchronizationProgress> onProgress,
        CancellationToken ct,
        bool dryRun = false
    )
    {
        // The local OnProgress function captures these locals and keeps the last forwarded stage,
        // value and time in them. They are assigned before the repository receives the callback,
        // so the closure never reads them unassigned.
        DateTime lastReportedAt;
        double lastReport;
        SynchronizationStage lastStage;

        SecureString password = new SecureString();
        try
        {
            _passwordEncryption.DecryptPassword(backup.Password, backup.Uid, password);
            Location location = ParseSasUri(sasUri);

            // In a dry run the initial stage is Preparing. Later, lastStage follows whatever stage
            // the throttle last forwarded, and the closing report uses that stage.
            lastStage = dryRun ? SynchronizationStage.Preparing : SynchronizationStage.Synchronizing;
            lastReport = 0D;
            lastReportedAt = SystemTime.Now();
            // This initial 0 goes straight to the caller and bypasses the throttle, so the start
            // is always reported.
            onProgress(SynchronizationProgress.Advanced(lastStage, 0D));
            var uploadedBytes = await _repository.SynchronizeAsync(
                backup.SourcePath,
                backup.ExcludeFilters,
                password,
                location,
                OnProgress,
                MaxBackupToRestoreSizeRatio,
                ct,
                dryRun
            );

            // The closing 1 passes through the throttle like any other value. If the repository
            // already forwarded 1, the rounded gain is 0 and no second report is sent.
            OnProgress(lastStage, 1D);

            return uploadedBytes;
        }
        finally
        {
            // The password is disposed even when decryption, URI parsing or the repository call
            // throws.
            password?.Dispose();
        }

        void OnProgress(SynchronizationStage stage, double? report)
        {
            // Null values are forwarded immediately. They leave lastStage, lastReport and
            // lastReportedAt unchanged, so they do not delay the next numeric report.
            if (report == null) //Indetermine progress has no report.
            {
                onProgress(SynchronizationProgress.Advanced(stage, report));
                return;
            }

            //Don't report a change too often.
            var now = SystemTime.Now();
            // Both conditions must hold. If the last forwarded value was 0.50, a report of 0.604
            // rounds to 0.60, a gain of 0.10, so it is forwarded once more than 500 ms have
            // passed. A report of 0.503 rounds to 0.50 and is dropped no matter how much time has
            // passed. A falling value is never forwarded.
            if (now - lastReportedAt > TimeSpan.FromMilliseconds(500) && Math.Round(report.Value, 2) - Math.Round(lastReport, 2) >= 0.01)
            {
                // Recording the stage here means the closing report of 1 is sent under the stage
                // that was forwarded last.
                lastStage = stage;
                lastReport = report.Value;
                lastReportedAt = now;
                onProgress(SynchronizationProgress.Advanced(stage, report));
            }
        }
    }

    public async Task<RestoreResult> RestoreAsync(
        CustomBackupInfo backup,
        string targetPath,
        string backupPath,
        Uri? sasUri,
        Action<double> onProgress,
        CancellationToken ct
    )
    {
        // A missing URI produces a failed result with an empty item list instead of an exception,
        // and no progress is reported at all.
        if (sasUri == null)
            return new RestoreResult("The cloud backup storage is not available", Array.Empty<(string, string)>());

		DateTime lastReportedAt;
		double lastReport;
        lastReport = 0D;
        lastReportedAt = SystemTime.Now();
        // The 0 is sent before decryption and before the integrity check, so a damaged backup
        // still produces one progress report before the error result.
        onProgress(0D);

        SecureString password = new SecureString();
        try
        {
            _passwordEncryption.DecryptPassword(backup.Password, backup.Uid, password);
            Location location = ParseSasUri(sasUri);

            // The check uses the same password and location as the restore. On failure it returns
            // an error result, and the repository's restore is never started.
            if (!await _repository.CheckIntegrityAsync(password, location, ct))
				return new RestoreResult("The cloud backup is damaged", Array.Empty<(string, string)>());

			// The repository's result is returned as is, so it can itself be a failure that
			// carries per-file errors.
			var result = await _repository.RestoreAsync(targetPath, password, location, backupPath, OnProgress, ct);
			// Like every other value, the closing 1 is only forwarded if more than 500 ms have
			// passed and the last forwarded value rounded to 0.99 or below.
			OnProgress(1D);
			return result;
		}
		finally
        {
            password?.Dispose();
        }

        // The same throttle rule as in SynchronizeAsync applies, without a stage and without a
        // null path.
        void OnProgress(double report)
        {
            //Don't report a change too often.
            var now = SystemTime.Now();
            if (now - lastReportedAt > TimeSpan.FromMilliseconds(500) && Math.Round(report, 2) - Math.Round(lastReport, 2) >= 0.01)
            {
                lastReport = report;
                lastReportedAt = now;
                onProgress(report);
            }
        }
    }

    public async Task<Stats> GetStatsAsync(CustomBackupInfo backup, Uri sasUri, CancellationToken ct)
    {
        SecureString password = new SecureString();
        try
        {
            _passwordEncryption.DecryptPassword(backup.Password, backup.Uid, password);
            Location location = ParseSasUri(sasUri);

			return await _repository.GetStatsForRestoreAsync(password, location, ct);
		}
		finally
        {
            password?.Dispose();
        }
    }

    /// <summary>
    /// This is the same integrity check that RestoreAsync runs before restoring, exposed on its
    /// own. It reports false instead of an error message.
    /// </summary>
    public async Task<bool> CheckBackup(CustomBackupInfo backup, Uri sasUri, CancellationToken ct)
    {
        SecureString password = new SecureString();
        try
        {
            _passwordEncryption.DecryptPassword(backup.Password, backup.Uid, password);
            Location location = ParseSasUri(sasUri);

            return await _repository.CheckIntegrityAsync(password, location, ct);
        }
        finally
        {
            password?.Dispose();
        }
    }

    /// <summary>
    /// Take a host of the form name.blob.suffix with path /cont/ and query ?tok. That gives account
    /// name, container cont, token tok and suffix suffix. The first host label is taken without
    /// checking it. If the host lacks ".blob.", IndexOf returns -1, and the suffix becomes the host
    /// from its fifth character onward.
    /// </summary>
    private static Location ParseSasUri(Uri sasUri)
	{
        string accountName = sasUri.Host.Split('.')[0];
        string containerId = sasUri.AbsolutePath.Trim('/');
        string sasToken = sasUri.Query.TrimStart('?');
        string endpointSuffix = sasUri.Host.Substring(sasUri.Host.IndexOf(".blob.", StringComparison.Ordinal) + ".blob.".Length);

        return new Location(accountName, containerId, sasToken, endpointSuffix);
	}

    public record Location(string AccountName, string ContainerId, string SasToken, string EndpointSuffix);

    /// <summary>
    /// The summary constructor leaves ErrorItems null, and the error constructor leaves Summary
    /// null. Callers must check Succeeded before reading either one.
    /// </summary>
    public sealed class RestoreResult
    {
        public RestoreResult(RestoreSummary summary)
        {
            Summary = summary;
            ErrorMessage = null;
        }

        public RestoreResult(string errorMessage, IReadOnlyList<(string filePath, string error)> errorItems)
        {
            Summary = null;
            ErrorMessage = errorMessage;
            ErrorItems = errorItems;
        }

        /// <summary>
        /// Success depends only on ErrorMessage being null. The attributes let the compiler treat
        /// Summary as non-null after a true result and ErrorMessage as non-null after a false one.
        /// </summary>
        [MemberNotNullWhen(true, nameof(Summary))]
        [MemberNotNullWhen(false, nameof(ErrorMessage))]
        public bool Succeeded => ErrorMessage == null;

        /// <summary>
        /// Statistics about the finished restore operation.
        /// Only available if <see cref="Succeeded"/> is <c>true</c>
        /// </summary>
        public RestoreSummary? Summary { get; }

        public string? ErrorMessage { get; }

        /// <summary>
        /// A list of files and error messages for the respective items.
        /// Only available if <see cref="Succeeded"/> is <c>false</c>
        /// </summary>
        public IReadOnlyList<(string filePath, string error)>? ErrorItems { get; }
    }

    public sealed record RestoreSummary
    {
        public required long TotalFileCount { get; init; }
        public required long TotalBytes { get; init; }
        public required long FilesRestored { get; init; }
        public required long BytesRestored { get; init; }
    }

    public sealed record Stats
    {
        public required string Path { get; init; }
        public required long TotalFileCount { get; init; }
        public required long TotalBytes { get; init; }
    }

    /// <summary>
    /// Every member receives the already decrypted password and the parsed location. The progress
    /// callbacks passed in are the storage's throttling wrappers, not the caller's delegates.
    /// </summary>
    public interface IBackupRepository
    {
        /// <summary>
        /// Initializes a repository.
        /// </summary>
        Task InitializeAsync(SecureString password, Location location, CancellationToken ct);

        /// <summary>
        /// The progress callback may pass null for indeterminate progress. CustomBackupStorage
        /// passes MaxBackupToRestoreSizeRatio as the ratio.
        /// </summary>
        Task<long> SynchronizeAsync(
            string? sourcePath, 
            string? excludeFilters, 
            SecureString password,
            Location location, 
            Action<SynchronizationStage, double?> onProgress,
            double maxBackupToRestoreSizeRatio,
            CancellationToken ct, 
            bool dryRun = false
        );

        Task<RestoreResult> RestoreAsync(string targetPath, SecureString password, Location location, string backupPath, Action<double> onProgress, CancellationToken ct);

        Task<Stats> GetStatsForRestoreAsync(SecureString password, Location location, CancellationToken ct);

        Task<bool> CheckIntegrityAsync(SecureString password, Location location, CancellationToken ct);
    }
}
