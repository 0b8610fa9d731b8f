/*
 * Watches a local imaging installation's configuration files and data directories, and passes
 * changed source files on to the upload pipeline. Initialize reads the deployment and server
 * configuration, then builds the monitored sources in a fixed order: the encryption key file, then
 * each institution's images, x-ray and video directories, then the backup and quality-control
 * directories. When the deployment or institutions config file changes, a handler runs under an
 * async lock and may tear down and rebuild the sources and the encryption provider. It then
 * reports the result through scoped requests and notifications. Missing paths are recorded, and a
 * 30-second timer retries adding those that carry directory parameters. Most shared state is read
 * and written under the reentrant _sync lock.
 */
#nullable enable

using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring;
using Lordatec.CloudDrive.Agent.Common.OS;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Encryption;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.FileAccess;
using Lordatec.Framework.Common.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

// ReSharper disable once InconsistentNaming
public class VistaSoftSourceFileProvider : IProvideVistaSoftInfo, IProvideInvalidPaths, IMonitorSourceFiles, IAccessSourceFile, IGetBackupableDataSize, IDisposable {

	private readonly VistaSoftInstallation _installation;
	private readonly IServiceScopeFactory  _scopes;
	private readonly UploadLoopPause _uploadPause;
	private readonly ILogger _logger;
	private readonly FileSystemWatcherFactory _watcherFactory;
	private readonly TimerFactory _timerFactory;
	/// <summary>
	/// Delay used between retries and before recovering from watch failures; falls back to
	/// Task.Delay when none is passed.
	/// </summary>
	private readonly Func<TimeSpan, CancellationToken, Task> _delayFunc;

	/// <summary>
	/// Wait before a failed watcher or source is rescanned and re-enabled, giving a file that is
	/// still being written time to settle.
	/// </summary>
	public static readonly TimeSpan DelayOnFileWatchingFailure = TimeSpan.FromSeconds(15);

	/// <summary>
	/// Monitored sources in build order; InitializeSources requires the list to be empty and always
	/// adds the key file entry first.
	/// </summary>
	private readonly List<IMonitorFiles> _sources       = [];
	/// <summary>
	/// Paths found missing; entries with Params are directories that CheckInvalidPaths can add
	/// later, while entries without Params are only reported.
	/// </summary>
	private readonly List<(PathError Path, MonitoredDirectoryParams? Params)> _invalidPaths = [];
	private readonly object                                  _sync    = new();
	/// <summary>
	/// Serialises the async config-change handlers so one reload finishes before the next starts; a
	/// plain lock cannot be held across their awaits.
	/// </summary>
	private readonly AsyncLock                               _reloadLock = new();

	/// <summary>
	/// Watches the deployment config; created once in Initialize and released only in Dispose.
	/// </summary>
	private BufferedFileWatcher? _developmentConfigWatcher;
	/// <summary>
	/// Watches the institutions config; recreated on every ReadServerConfig and disposed by
	/// ResetServerConfig.
	/// </summary>
	private BufferedFileWatcher? _institutionsConfigWatcher;
	private readonly ISystemTimer _pathTimer;

	// ReSharper disable once InconsistentlySynchronizedField
	private VistaSoftInstallation.ServerConfig? _serverConfig;

	// ReSharper disable once InconsistentlySynchronizedField
	private string? _dataRootPath;

	// ReSharper disable once InconsistentlySynchronizedField
	private VistaSoftInstallation.InstitutionsConfig? _institutionConfigs;

	// ReSharper disable InconsistentlySynchronizedField
	private ProtectionProvider? _dataProtector;
	// ReSharper restore InconsistentlySynchronizedField

	// ReSharper disable once InconsistentlySynchronizedField
	private KeyFile? _keyFile;

	// ReSharper disable once InconsistentlySynchronizedField
	private bool? _shouldBeEncrypted;

	// ReSharper disable once InconsistentlySynchronizedField
	private bool _keyFileMissingOrCorrupt;

	/// <summary>
	/// Injected factories fall back to the standard implementations; the path timer is created with
	/// two 30-second intervals to call CheckInvalidPaths.
	/// </summary>
	public VistaSoftSourceFileProvider(
		VistaSoftInstallation installation,
		IServiceScopeFactory scopes,
		UploadLoopPause uploadPause,
		Common.Logging.ILogger<VistaSoftSourceFileProvider> logger,
		FileSystemWatcherFactory? watcherFactory = null,
		TimerFactory? timerFactory = null,
		Func<TimeSpan, CancellationToken, Task>? delayFunc = null) {

		_installation = installation;
		_scopes = scopes;
		_uploadPause = uploadPause;
		_logger = logger;
		_watcherFactory = watcherFactory ?? StandardFileSystemWatcher.Create;
		_timerFactory = timerFactory ?? StandardTimer.Create;
		_delayFunc = delayFunc ?? Task.Delay;

		_pathTimer = StandardTimer.Create(
			CheckInvalidPaths,
			TimeSpan.FromSeconds(30),
			TimeSpan.FromSeconds(30)
		);
	}

	/// <summary>
	/// Exceptions are logged rather than thrown, so a failure leaves whatever state was set before
	/// it.
	/// </summary>
	public virtual void Initialize() {

		lock (_sync) {
			try {
				if (!_installation.IsAvailable) {
					_logger.WarnFormat(
						"VistaSoft installation at '{0}' is not available!",
						_installation.InstallPath
					);
					return;
				}

				// The deployment watcher is created before the compatibility check, so an
				// incompatible installation still reloads when its deployment config changes.
				_developmentConfigWatcher = BufferedFileWatcher.ForFile(
					_installation.DeploymentConfigPath,
					_watcherFactory,
					_timerFactory,
					(filePath, updateType) => OnDeploymentConfigChanged(filePath, updateType),
					(watcher, _) => OnConfigFileWatchingFailed(watcher, OnDeploymentConfigChanged),
					true,
					_uploadPause
				);

				if (!_installation.CheckCompatibility(out var version)) {
					_logger.WarnFormat(
						"VistaSoft installation at '{0}' has version '{1}' and therefore is not compatible!",
						_installation.InstallPath,
						version
					);
					return;
				}

				// Sources are built only when the root path exists and the institution configs
				// parsed.
				if (ReadServerConfig()) {
					InitializeSources();
				}

			} catch (Exception ex) {
				_logger.ErrorFormat(
					ex,
					"Exception while loading VistaSoft data from VistaSoft installation path '{0}' has occurred!",
					_installation.InstallPath
				);
			}
		}
	}

	/// <summary>
	/// Clears the previous configuration first, so on any false return the root path and
	/// institution configs are null and earlier invalid paths are gone.
	/// </summary>
	private bool ReadServerConfig() {
		
		lock (_sync) {

			ResetServerConfig();

			_serverConfig = _installation.ReadServerConfig();

			// A null root path fails PathExists and is logged, but CheckPath does not record it as
			// an invalid path.
			if (!CheckPath(_serverConfig?.RootPath, path => $"Data root path of VistaSoft installation at '{_installation.InstallPath}' is not existing! ({path})"))
				return false;

			_dataRootPath = _serverConfig!.RootPath;

			var institutionsConfigDir = Path.GetDirectoryName(_serverConfig.InstitutionsConfigPath);

			// The watcher needs an existing parent directory; a missing file inside an existing
			// directory is still watched.
			if (institutionsConfigDir != null && Directory.Exists(institutionsConfigDir)) {
				_institutionsConfigWatcher = BufferedFileWatcher.ForFile(
					_serverConfig.InstitutionsConfigPath,
					_watcherFactory,
					_timerFactory,
					(filePath, updateType) => OnInstitutionConfigChanged(filePath, updateType),
					(watcher, _) => OnConfigFileWatchingFailed(watcher, OnInstitutionConfigChanged),
					false,
					_uploadPause
				);
			} else {
				_logger.Warn("File to watch '" + _serverConfig.InstitutionsConfigPath + "' does not exist!");
			}

			_institutionConfigs = _serverConfig.ReadInstitutionConfigs();

			// True only when the institution configs were read, which InitializeSources requires.
			return _institutionConfigs != null;
		}

	}

	/// <summary>
	/// Leaves sources and the protection provider alone; callers dispose those separately when
	/// needed.
	/// </summary>
	private void ResetServerConfig() {
		_invalidPaths.Clear();

		_dataRootPath = null;
		_institutionConfigs = null;

		_serverConfig = null;
		_institutionsConfigWatcher?.Dispose();
		_institutionsConfigWatcher = null;
	}

	/// <summary>
	/// Requires that no key file or protector is loaded, so callers run DisposeProtectionProvider
	/// first. Outcomes: installation unavailable means not encrypted and not flagged; unreadable
	/// status means encrypted and flagged; otherwise encryption is expected only when the status is
	/// Active.
	/// </summary>
	private void InitializeProtectionProvider(SourceFile? keyFile) {

		Check.State(_keyFile == null, "Expected encryption to be not configured here!");
		Check.State(_dataProtector == null, "Expected encryption to be not configured here!");

		if (!_installation.IsAvailable) {
			lock (_sync) {
				_shouldBeEncrypted = false;
				_keyFileMissingOrCorrupt = false;
			}
			return;
		}

		// A null status comes with the exception that explains it, which the check below enforces.
		var (encryptionStatus, statusException) = _installation.GetEncryptionStatus();

		if (encryptionStatus == null) {
			Check.State(statusException != null, "statusException != null");
			_logger.WarnFormat(statusException, "Unable to retrieve encryption status, assuming VistaSoft installation to be corrupt");
			lock (_sync) {
				_shouldBeEncrypted = true;
				_keyFileMissingOrCorrupt = true;
			}
			return;
		}

		lock (_sync) {
			_shouldBeEncrypted = encryptionStatus is
				VistaSoftInstallation.EncryptionStatus.Active;

			if (keyFile == null) {
				// For example, no key file with status Active flags the key file as missing, while
				// status Disabled does not.
				_keyFileMissingOrCorrupt = encryptionStatus != VistaSoftInstallation.EncryptionStatus.Disabled;
				return;
			}
		}

		try {
			// Opened read-only with read sharing, so other readers of the key file are not
			// blocked.
			using var keyFileStream = Framework.Common.FileAccess.SystemFile.OpenStreamWithRetries(keyFile.FullPath, new FileStreamOptions() {
				Access = FileAccess.Read,
				Share = FileShare.Read,
				Mode = FileMode.Open
			});

			_keyFile = KeyFile.Read(keyFileStream, false);

			// Unless encryption is Active, a key file without an active certificate is accepted.
			Check.State(
				encryptionStatus is not VistaSoftInstallation.EncryptionStatus.Active
				|| _keyFile.ActiveCertificate != null,
				"No active certificate in key file but encryption is active"
			);

			// The protector gets the active certificate plus a copy of the old certificates, so
			// data protected under earlier keys can still be handled.
			_dataProtector = new ProtectionProvider(
				_keyFile.ActiveCertificate,
				[.. _keyFile.OldCertificates]
			);

			lock (_sync) {
				_keyFileMissingOrCorrupt = false;
			}

		} catch (IOException e) {
			_logger.ErrorFormat(e, "Could not read encryption key file");

			// An IO failure flags the key file only when encryption is not Disabled.
			if (encryptionStatus != VistaSoftInstallation.EncryptionStatus.Disabled) {
				lock (_sync) {
					_keyFileMissingOrCorrupt = true;
				}
			}
		} catch (Exception e) {
			// Any non-IO failure flags the key file whatever the encryption status.
			_logger.ErrorFormat(e, "Could not read encryption key file because it is corrupted.");
			lock (_sync) {
				_keyFileMissingOrCorrupt = true;
			}
		}
	}

	/// <summary>
	/// Rebuilds encryption under the lock, then publishes without waiting after the lock is
	/// released.
	/// </summary>
	private void OnKeyFileChanged(SourceFile sourceFile)
	{
		bool hasValidKeyFile;
		lock (_sync) {
			DisposeProtectionProvider();
			InitializeProtectionProvider(sourceFile);
			hasValidKeyFile = ReadKeyFile(sourceFile) && !_keyFileMissingOrCorrupt;
			// The result of ReadKeyFile is combined with the flag set by InitializeProtectionProvider, so
			// a key file that cannot be opened always reports missing or corrupt.
			_keyFileMissingOrCorrupt = !hasValidKeyFile;
		}

		_scopes.PublishNoWait(new VistaSoftConfigChangedNotification {
			KeyFileMissingOrCorrupted = !hasValidKeyFile
		}, CancellationToken.None);
	}

	/// <summary>
	/// True only when the file opens; a false result from TryOpenReadWithHash fails the state check
	/// and, like an open failure, is caught and reported as false.
	/// </summary>
	private bool ReadKeyFile(SourceFile sourceFile) {
		try
		{
			// throws exceptions when file not found
			var isPositively = sourceFile.TryOpenReadWithHash(out var stream, out _);
			Check.State(isPositively, "A tombstone for a key file cannot exist.");
			return true;
		}
		catch (Exception e)
		{
			_logger.WarnFormat("Could not open file '{0}' due to '{1}'", sourceFile, e.Message);
			return false;
		}
	}

	/// <summary>
	/// Async void handler for watcher events. The outcome depends on the old and new root paths: if
	/// the root has vanished, everything is torn down and DataNotFound is published; if both are
	/// null, nothing happens; if the path is unchanged, only a version update is requested;
	/// otherwise a full reload runs.
	/// </summary>
	private async void OnDeploymentConfigChanged(string filePath, SourceFileUpdateType updateType) {
		_logger.Info($"Deployment configuration has " + updateType.ToString().ToLowerInvariant() + ". Reloading VistaSoft data...");
		using ( await _reloadLock.EnterAsync()) {
			string? oldDataRootPath;
			lock (_sync) {
				oldDataRootPath = _dataRootPath;
			}
			// The retry result is ignored; if every attempt fails, serverConfig stays null and is
			// treated as a missing root path.
			VistaSoftInstallation.ServerConfig? serverConfig = null;
			await ExecuteWithRetries(
				() => (serverConfig = _installation.ReadServerConfig()) != null,
				CancellationToken.None,
				"read VistaSoft configuration"
			);
			var rootPath = serverConfig?.RootPath;
			// Runs only when a root path was loaded before, so the DataNotFound notification is
			// published once per loss rather than on every change.
			if (rootPath == null && oldDataRootPath != null) {
				lock (_sync) {
					_dataRootPath = rootPath;
					DisposeSources();
					DisposeProtectionProvider();
					ResetServerConfig();
				}

				await _scopes.PublishAsync(
					new VistaSoftConfigChangedNotification {
						DataNotFound = true
					},
					CancellationToken.None
				);
				return;
			}
			if (oldDataRootPath == null && rootPath == null) {
				return;
			}

			// For example, old "D:\Data" and new "D:\Data" only refresh the version, and the
			// uploads are left untouched.
			if (oldDataRootPath.IsSamePath(rootPath)) {
				await _scopes.SendAsync(new UpdateVistaSoftVersionRequest(), CancellationToken.None);
			} else {
				await ReloadServerDataWithRetries();
			}

			await _scopes.PublishAsync(
				new VistaSoftConfigChangedNotification(),
				CancellationToken.None
			);

		}
	}

	/// <summary>
	/// Async void handler; reinitialises uploads only when the institution data really changed.
	/// </summary>
	private async void OnInstitutionConfigChanged(string _, SourceFileUpdateType updateType) {

		_logger.Info($"Institution configuration has been " + updateType.ToString().ToLowerInvariant() + ". Reloading institution data...");
		using (await _reloadLock.EnterAsync()) {
			// Each retry overwrites this flag, so it reflects the last attempt only.
			bool hasChanges = false;

			await ExecuteWithRetries(
				() => ReloadInstitutionData(out hasChanges),
				CancellationToken.None,
				"reload institution data"
			);

			if (hasChanges) {
				await _scopes.SendAsync(new InitializeUploadsRequest {
					Cause = UploadsInitializationCause.InstitutionConfigChanged
				}, CancellationToken.None);
			}
		}
	}

	/// <summary>
	/// Requires a loaded server config and institution configs and an empty source list. The
	/// protection provider is set up from the key file before any directory that uses protection is
	/// added.
	/// </summary>
	private void InitializeSources() {
		Check.State(_serverConfig != null, "_serverConfig != null");
		Check.State(_institutionConfigs != null, "_institutionConfigs != null");
		Check.State(_sources.IsEmpty(), "_sources.IsEmpty()");

		var encryptionKeyFile = new EncryptionKeyFile(
			_serverConfig.KeyFilePath,
			_timerFactory,
			OnKeyFileChanged,
			OnFileMonitoringFailed,
			_watcherFactory,
			_uploadPause
		);

		_sources.Add(encryptionKeyFile);

		var keyFile = encryptionKeyFile.SourceFile;
		InitializeProtectionProvider(keyFile);

		foreach (var institutionConfig in _institutionConfigs.Institutions) {

			// The "N" format gives the uid as 32 hex digits without hyphens, which prefixes each
			// institution's directory ids.
			var institutionUid = institutionConfig.Institution.Uid.ToString("N");

			// Only institution directories pass true for useProtection; backup and quality-control
			// directories are added without encryption settings.
			AddSourceDirectory(
				institutionConfig.ImagesPath,
				Path.Combine(institutionUid, "Images"),
				new VistaSoftPatientImagesFileMatcher(),	// DataInfo.dat and png
				true
			);
			AddSourceDirectory(
				institutionConfig.DbswinXrayPath,
				Path.Combine(institutionUid, "DbswinXray"),
				new DbswinImagesFileMatcher(true),          // DataInfo.dat and jpg
				true
			);
			AddSourceDirectory(
				institutionConfig.DbswinVideoPath,
				Path.Combine(institutionUid, "DbswinVideo"),
				new DbswinImagesFileMatcher(false),			// DataInfo.dat and mp4 or xvid
				true
			);
		}

		AddSourceDirectory(
			_serverConfig.BackupPath,
			"Backup",
			new BackupFileMatcher(),
			false
		);
		AddSourceDirectory(
			_serverConfig.QualityControlImagesPath,
			Path.Combine("QualityControl", "Images"),
			new QualityControlImagesFileMatcher(true),
			false
		);
		AddSourceDirectory(
			_serverConfig.QualityControlPlateChecksPath,
			Path.Combine("QualityControl", "PlateChecks"),
			new QualityControlImagesFileMatcher(false),
			false
		);
	}

	/// <summary>
	/// A null path returns null without recording anything. A missing path is recorded with its
	/// parameters so that CheckInvalidPaths can add it later.
	/// </summary>
	private MonitoredDirectory? AddSourceDirectory(string? fullPath, string directoryId, FilePathMatcher filePathMatcher, bool useProtection) {

		if (fullPath == null || !CheckPath(fullPath, path => $"Source path \"{path}\" does not exist!", new MonitoredDirectoryParams {
				Path = fullPath,
				DirectoryId = directoryId,
				FilePathMatcher = filePathMatcher,
				UseProtection = useProtection
			}))
			return null;

		// Rejects overlap in either direction with any existing directory, e.g. "D:\Data\Images"
		// and "D:\Data\Images\2020", because the same files would otherwise be monitored twice.
		_sources.OfType<MonitoredDirectory>().ForEach(
			md => Check.State(
				!md.FullPath.IsSubPathOf(fullPath) && !fullPath.IsSubPathOf(md.FullPath),
				$"Nested source directories detected: \"{fullPath}\" and \"{md.FullPath}\""
			)
		);

		// GetEncryptionSettings is passed as a delegate, so the directory reads the current
		// protector when it uses it, even after a reload replaces it.
		var md = new MonitoredDirectory(
			fullPath,
			directoryId,
			filePathMatcher,
			_watcherFactory,
			_timerFactory,
			UpdateSourceFiles,
			OnFileMonitoringFailed,
			useProtection ? GetEncryptionSettings : null,
			_uploadPause
		);

		_sources.Add(md);
		return md;
	}

	// ReSharper disable once InconsistentlySynchronizedField
	private async Task ReloadServerDataWithRetries() {
		// Sources and encryption are released before the retries, so the InitializeSources call
		// inside ReloadServerData finds the source list empty.
		lock (_sync) {
			DisposeSources();
			DisposeProtectionProvider();
		}

		var isSuccess = await ExecuteWithRetries(
			ReloadServerData,
			CancellationToken.None,
			"reload VistaSoft data"
		);

		// When every attempt fails, any key file or protector created by a partial attempt is
		// released; uploads are reinitialised either way.
		if (!isSuccess) {
			lock (_sync) {
				DisposeProtectionProvider();
			}
		}

		await _scopes.SendAsync(new InitializeUploadsRequest {
			Cause = UploadsInitializationCause.ServerConfigChanged
		}, CancellationToken.None);
	}

	/// <summary>
	/// Makes up to five attempts, waiting 10, 20, 50 and 100 ms between them, with a 0 ms wait
	/// after the last. A false result, an IOException or a JsonException leads to another try; any
	/// other exception is logged and returns false at once.
	/// </summary>
	private async Task<bool> ExecuteWithRetries(Func<bool> funcToExecute, CancellationToken ct, string description) {
		foreach (var retryDelayMilliseconds in new[] { 10, 20, 50, 100, 0 }) {
			// Cancellation is checked only before each attempt; an attempt that has started runs
			// to completion.
			if (ct.IsCancellationRequested) {
				break;
			}
			try {
				_logger.InfoFormat("Trying to {0}", description);
				if (funcToExecute()) {
					return true;
				}
			} catch (Exception e) {
				switch (e) {
					case IOException:
					case System.Text.Json.JsonException:
						_logger.WarnFormat(e, "Exception while trying to {0}!", description);
						break;
					default:
						_logger.ErrorFormat(e, "Exception while trying to {0}!", description);
						return false;
				}
			}

			await _delayFunc(TimeSpan.FromMilliseconds(retryDelayMilliseconds), ct);
		}

		return false;
	}

	/// <summary>
	/// The whole read-and-build step holds the lock, so readers never see a half-built source list.
	/// </summary>
	private bool ReloadServerData() {
		lock (_sync) {
			var success = ReadServerConfig();
			if (success) {
				InitializeSources();
			}
			return success;
		}
	}

	// ReSharper disable once InconsistentlySynchronizedField
	private bool ReloadInstitutionData(out bool hasChanges) {
		// If nothing changed, sources are left as they are and only the read result is returned;
		// if something changed, everything is torn down and rebuilt only when the new config
		// parsed.
		lock (_sync) {
			var oldConfig = _institutionConfigs;

			Check.State(_serverConfig != null, "_serverConfig != null");
			_institutionConfigs = _serverConfig.ReadInstitutionConfigs();
			var success = _institutionConfigs != null;

			hasChanges = HasAnyInstitutionConfigChanged(oldConfig, _institutionConfigs);

			if (!hasChanges) {
				return success;
			}

			DisposeProtectionProvider();
			DisposeSources();

			if (success) {
				InitializeSources();
			}
			
			return success;
		}
	}

	/// <summary>
	/// A null config on either side counts as changed unless both are null. Otherwise a different
	/// institution count counts as changed, as does any old institution that is missing from the
	/// new list or has a different path.
	/// </summary>
	private static bool HasAnyInstitutionConfigChanged(
		VistaSoftInstallation.InstitutionsConfig? oldConfig,
		VistaSoftInstallation.InstitutionsConfig? newConfig) {

		if (oldConfig == null) {
			return newConfig != null;
		}

		if (newConfig == null) {
			return true;
		}

		var oldInstitutions = oldConfig.Institutions;
		var newInstitutions = newConfig.Institutions;

		if (oldInstitutions.Count != newInstitutions.Count) {
			return true;
		}

		// Institutions whose uid has no match in the new list count as changed, so a swap of uids
		// with equal counts is detected.
		return oldInstitutions
			.Where(ic => ic.Institution != null)
			.Any(existingConfig => {
				var institutionUid = existingConfig.Institution.Uid;
				var newConfigItem = newInstitutions.FirstOrDefault(config => config.Institution?.Uid == institutionUid);

				// DatabasePath is compared too, so a change to it triggers a rebuild even though
				// no directory is monitored for it here.
				return newConfigItem == null || (
				       existingConfig.ImagesPath != newConfigItem.ImagesPath ||
					   existingConfig.DatabasePath != newConfigItem.DatabasePath ||
				       existingConfig.DbswinXrayPath != newConfigItem.DbswinXrayPath ||
					   existingConfig.DbswinVideoPath != newConfigItem.DbswinVideoPath);
			});
	}

	/// <summary>
	/// Callback from the monitored directories; empty batches are dropped and the rest is sent
	/// without waiting.
	/// </summary>
	private void UpdateSourceFiles(IReadOnlyCollection<SourceFile> sourceFiles) {
		if (sourceFiles.Count == 0) {
			return;
		}

		_scopes.SendNoWait(new UpdateSourceFilesRequest {
			Updates = sourceFiles
		});
	}

	/// <summary>
	/// Runs outside _reloadLock; the handler it calls takes that lock itself.
	/// </summary>
	private async void OnConfigFileWatchingFailed(FileWatcher watcher, Action<string, SourceFileUpdateType> onConfigFileChanged) {

		// Unfortunately, the error-state will not disappear(!) until watching is restarted.
		// We need to wait because the DeploymentConfig may still be written at this moment.
		await _delayFunc(DelayOnFileWatchingFailure, CancellationToken.None);

		// We already call the notification here, even if the watcher is not working!
		// This is because we need to de-initialize encryption in case the directory has just been deleted.
		onConfigFileChanged(
			watcher.FullPath,
			Framework.Common.FileAccess.SystemFile.Exists(watcher.FullPath)
				? SourceFileUpdateType.Changed
				: SourceFileUpdateType.Removed
		);

		try {
			watcher.IsEnabled = true;	// Retry restarting file watching...
		} catch (IOException e) {
			_logger.Error($"Error occurred while attempting to enable watching the file '{watcher.FullPath}'", e);
		}
	}

	// When file-watching fails for a directory, we re-create the file watchers.
	private async void OnFileMonitoringFailed(IMonitorFiles monitorFiles) {
		var monitorErrorSourceName = (monitorFiles as MonitoredDirectory)?.DirectoryId ??
		                             (monitorFiles as MonitoredFile)?.SourceFile?.PathName;
		if (monitorErrorSourceName != null) {
			try {
				await _delayFunc(DelayOnFileWatchingFailure, CancellationToken.None);
				var updateRequests = new List<Task>();
				lock (_sync) {
					var files = monitorFiles.EnumerateFiles(CancellationToken.None);
					// Files are enumerated under the lock and sent in chunks of 20, e.g. 45 files
					// make three requests of 20, 20 and 5; the requests are awaited after the lock
					// is released.
					foreach (var fileChunk in files.Chunk(20)) {
						var updateTask = _scopes.SendAsync(new UpdateSourceFilesRequest { Updates = fileChunk }, CancellationToken.None);
						updateRequests.Add(updateTask);
					}
				}
				await Task.WhenAll(updateRequests);
			}
			catch (Exception)
			{
				// NO LOGGING POSSIBLE HERE!
				// The exception will only occur if the server shuts down.
				// Which is fine, because then the files will be updated anyway, when the server starts again.
			}
		}
		// Monitoring is re-enabled whether or not the rescan succeeded.
		lock (_sync) {
			try {
				monitorFiles.EnableMonitoring(true);	// Retry restarting file watching...
			} catch (IOException e) {
				_logger.Error($"Error occurred while attempting to enable watching the file or directory '{monitorFiles.FullPath}'", e);
			}
		}
	}

	/// <summary>
	/// True for an existing file or directory; the directory check is skipped for a null path.
	/// </summary>
	private static bool PathExists(string? path) {
		return Framework.Common.FileAccess.SystemFile.Exists(path) || (path != null && Framework.Common.FileAccess.SystemFile.SafeDirectoryExists(path));
	}

	/// <summary>
	/// Logs the message built from the path and records only non-null paths; the params attached
	/// make an entry retryable by CheckInvalidPaths.
	/// </summary>
	protected bool CheckPath(string? path, Func<string?, FormattableString> loggerText, MonitoredDirectoryParams? srcDirParams = null) {
		if (PathExists(path)) {
			return true;
		}

		_logger.Warn(loggerText(path).ToString()!);

		if (path != null)
			_invalidPaths.Add((new PathError(path), srcDirParams));

		return false;
	}

	/// <summary>
	/// Timer callback; exceptions are logged so that later timer runs still happen.
	/// </summary>
	public void CheckInvalidPaths(object? state) {
		try {
			lock (_sync) {
				if (_invalidPaths.IsEmpty()) {
					return;
				}

				// Loops over a copy because successful entries are removed from the list during
				// the loop.
				foreach (var invalidPath in _invalidPaths.ToList()) {
					var srcDirParams = invalidPath.Params;
					if (srcDirParams != null) {
						// Re-adds a path only when it exists now and overlaps no monitored
						// directory, which would otherwise make AddSourceDirectory fail its
						// nesting check.
						if (PathExists(invalidPath.Path.Path) &&
						    !_sources.OfType<MonitoredDirectory>().Any(
							    md => md.FullPath.IsSubPathOf(srcDirParams.Path) || srcDirParams.Path.IsSubPathOf(md.FullPath))) {

							var md = AddSourceDirectory(
								srcDirParams.Path,
								srcDirParams.DirectoryId,
								srcDirParams.FilePathMatcher,
								srcDirParams.UseProtection
							);

							if (md != null) {
								var newFiles = md.EnumerateFiles(CancellationToken.None);
								// Send all files in chunks
								foreach (var chunk in newFiles.Chunk(100)) {
									UpdateSourceFiles(chunk);
								}

								// Remove only if success - else try again later...
								_invalidPaths.Remove(invalidPath);
							}
						}
					}
				}
			}
		} catch (Exception e) {
			_logger.ErrorFormat(e, "Exception occurred while checking invalid path errors: '{0}'.", e.Message);
		}
	}

	/// <summary>
	/// The snapshot is taken under the lock; the files themselves are enumerated lazily by the
	/// caller after the lock is released.
	/// </summary>
	public IEnumerable<SourceFile> EnumerateAllFiles(CancellationToken ct) {
		List<IMonitorFiles> sources;
		lock (_sync) {
			sources = _sources.ToList();
		}
		return sources.SelectMany(m => m.EnumerateFiles(ct));
	}

	/// <summary>
	/// Both enabling and disabling rebuild encryption from the key file source before the watchers
	/// are switched.
	/// </summary>
	public void EnableFileMonitoring(bool enable) {

		lock (_sync) {

			var encryptionKeyFile = _sources
				.OfType<EncryptionKeyFile>()
				.SingleOrDefault(); // There is exactly one EncryptionKeyFile, when initialized...

			DisposeProtectionProvider();
			InitializeProtectionProvider(encryptionKeyFile?.SourceFile); // Re-create encryption on enabling

			foreach (var source in _sources) {
				try {
					source.EnableMonitoring(enable);
				} catch (IOException e) {
					_logger.Error($"Error occurred while attempting to {(enable ? "enable" : "disable")} watching the file or directory '{source.FullPath}'", e);
					// Recorded without params, so the timer never retries it; it stays until a
					// reset clears the list.
					_invalidPaths.Add((new PathError(source.FullPath), null));
					_scopes.PublishNoWait(new UploadCacheChangedNotification {
						ErrorsChanged = true
					});
				}
			}

			if (_institutionsConfigWatcher != null) {
				_institutionsConfigWatcher.IsEnabled = enable;
			}
		}
	}

	public VistaSoftInfo GetVistaSoftInfo() {

		lock (_sync) {
			// The monitored directories are followed by the installation and program-data paths.
			var paths = _sources.OfType<MonitoredDirectory>().Select(md => md.FullPath).WhereNotNull().Concat([_installation.InstallPath, _installation.ProgramDataPath]).ToList();

			return new VistaSoftInfo(
				BaseDataPath: _dataRootPath,
				VistaSoftDirectories: paths,
				InvalidPaths: _invalidPaths.Select(e => e.Path).ToList(),
				LocalDataUid: _serverConfig?.DatabaseUid,
				LocalVersion: _installation.ReadVersion(),
				EncryptionActive: _installation.HasActiveEncryptionKey(),
				EncryptionFileMissingOrCorrupt: _keyFileMissingOrCorrupt
			);
		}
	}

	public List<PathError> GetInvalidPaths() {
		lock (_sync) {
			return _invalidPaths.Select(e => e.Path).ToList();
		}
	}

	/// <summary>
	/// The first source whose TryGetFile succeeds supplies the file; the result is returned as an
	/// already completed task.
	/// </summary>
	public Task<SourceFile?> GetFileAsync(string pathName) {

		lock (_sync) {
			VistaSoftSourceFile? file = null;
			_sources.FirstOrDefault(s => s.TryGetFile(pathName, out file));
			return Task.FromResult((SourceFile?) file);
		}
	}

	// ReSharper disable once InconsistentlySynchronizedField
	public long GetDataSize(CancellationToken ct) {

		lock (_sync) {
			// Unlike EnumerateAllFiles, enumeration here runs inside the lock; files whose size
			// cannot be read count as 0.
			return EnumerateAllFiles(ct).Sum(sf => sf.SafeGetFileSize() ?? 0);
		}
	}

	/// <summary>
	/// Null whenever encryption is torn down, for example during a reload.
	/// </summary>
	public ProtectionProvider? DataProtector {
		get {
			lock (_sync) {
				return _dataProtector;
			}
		}
	}

	private (ProtectionProvider? Provider, bool ShouldBeEncrypted) GetEncryptionSettings() {
		lock (_sync) {
			// A status that was never set counts as not encrypted.
			return (_dataProtector, _shouldBeEncrypted ?? false);
		}
	}

	public KeyFile? KeyFile {
		get {
			lock (_sync) {
				return _keyFile;
			}
		}
	}

	public string? KeyFilePath {
		get {
			lock (_sync) {
				return _serverConfig?.KeyFilePath;
			}
		}
	}

	/// <summary>
	/// Releases sources, encryption, configuration, the deployment watcher and the path timer.
	/// </summary>
	void IDisposable.Dispose() {
		DisposeSources();
		DisposeProtectionProvider();
		ResetServerConfig();

		_developmentConfigWatcher?.Dispose();
		_developmentConfigWatcher = null;

		_pathTimer.Dispose();
	}

	private void DisposeSources() {
		// Disposes every source that implements IDisposable and then empties the list, meeting
		// InitializeSources' empty-list precondition.
		_sources.OfType<IDisposable>().ForEach(s => s.Dispose());
		_sources.Clear();
	}

	private void DisposeProtectionProvider() {
		_dataProtector?.Dispose();
		_keyFile?.Dispose();

		// Both are nulled so that InitializeProtectionProvider's preconditions hold on the next
		// call.
		_dataProtector = null;
		_keyFile = null;
	}

}
