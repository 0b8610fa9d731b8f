using System.Security;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;
using Lordatec.CloudDrive.Agent.Service.Restic;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.CustomBackupStorage;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Destinations;

/// <summary>
/// Keeps a custom backup in a restic repository at the storage location of the backup. restic keeps
/// only the latest snapshot, since the cloud storage keeps the versions; old data is pruned once the
/// repository grows beyond <c>maxBackupToRestoreSizeRatio</c> times the size of the data.
/// </summary>
public sealed class CustomBackupAdapter : IBackupRepository
{
    private readonly string _resticPath;
    private readonly string _dataPath;
    private readonly string? _storageUrl;

    /// <param name="resticPath">The restic executable.</param>
    /// <param name="dataPath">The folder of restic's cache and of the exclude files.</param>
    /// <param name="storageUrl">
    /// Where the containers are when not in Azure: the URL of a restic REST server, or a folder.
    /// </param>
    public CustomBackupAdapter(string resticPath, string dataPath, string? storageUrl = null)
    {
        _resticPath = resticPath;
        _dataPath = dataPath;
        _storageUrl = storageUrl;
    }

    public async Task InitializeAsync(SecureString password, Location location, CancellationToken ct)
    {
        // The caller disposes the password once this method returns to it.
        using var passwordCopy = password.Copy();
        var (repository, environment) = GetRepository(location);

        var result = await new ResticApi.InitCommand(_resticPath, repository, passwordCopy, environment).Run(ct);
        ThrowOnFailure(result);
    }

    public async Task<long> SynchronizeAsync(string? sourcePath, string? excludeFilters, SecureString password,
        Location location, Action<SynchronizationStage, double?> onProgress, double maxBackupToRestoreSizeRatio,
        CancellationToken ct, bool dryRun = false)
    {
        if (string.IsNullOrEmpty(sourcePath) || !Directory.Exists(sourcePath))
            throw new CustomBackupException(backup => [new SourcePathError(backup)], $"Source path '{sourcePath}' was not found");

        var (repository, environment) = GetRepository(location);
        var stage = dryRun ? SynchronizationStage.Preparing : SynchronizationStage.Synchronizing;
        var excludeFile = WriteExcludeFile(sourcePath, excludeFilters);
        ResticApi.Result<ResticApi.BackupCommand.Summary> result;
        try
        {
            result = await new ResticApi.BackupCommand(_resticPath, repository, password, sourcePath, false, environment)
            {
                ExcludeFile = excludeFile,
                DryRun = dryRun
            }.Run(ct, status => onProgress(stage, status.PercentDone));
        }
        finally
        {
            if (excludeFile != null)
                File.Delete(excludeFile);
        }

        // restic still writes a snapshot when some source files could not be read.
        if (result.ExitCode == ResticApi.ExitCode.SourceDataNotReadable && !dryRun)
        {
            var items = result.ErrorItems ?? [];
            throw new CustomBackupException(
                backup => items.Select(item => (CustomBackupError)new SourceFileReadError(backup, item.Item)).ToArray(),
                result.ErrorText ?? "Source files could not be read");
        }

        ThrowOnFailure(result);

        if (dryRun)
            return await GetRepositorySize(repository, password, environment, ct) + (long)(result.Message?.DataAdded ?? 0);

        onProgress(SynchronizationStage.Cleanup, null);
        await RemoveOldSnapshots(repository, password, environment, result.Message?.SnapshotId, maxBackupToRestoreSizeRatio, ct);

        return await GetRepositorySize(repository, password, environment, ct);
    }

    public async Task<RestoreResult> RestoreAsync(string targetPath, SecureString password, Location location,
        string backupPath, Action<double> onProgress, CancellationToken ct)
    {
        var (repository, environment) = GetRepository(location);

        var result = await new ResticApi.RestoreCommand(_resticPath, repository, password, targetPath, backupPath, environment)
            .Run(ct, status => onProgress(status.PercentDone));

        if (!result.IsSuccess || result.Message is not { } summary)
        {
            return new RestoreResult(result.ErrorText ?? "The restore has failed",
                (result.ErrorItems ?? []).Select(item => (filePath: item.Item, error: item.Message)).ToList());
        }

        return new RestoreResult(new RestoreSummary
        {
            TotalFileCount = (long)summary.TotalFiles,
            TotalBytes = (long)summary.TotalBytes,
            FilesRestored = (long)summary.FilesRestored,
            BytesRestored = (long)summary.BytesRestored
        });
    }

    public async Task<CustomBackupStorage.Stats> GetStatsForRestoreAsync(SecureString password, Location location, CancellationToken ct)
    {
        var (repository, environment) = GetRepository(location);
        var snapshot = await GetLatestSnapshot(repository, password, environment, ct)
                       ?? throw new CustomBackupException(backup => [new UnknownError(backup, "The backup holds no data")], "The backup holds no data");

        return new CustomBackupStorage.Stats
        {
            Path = snapshot.Paths.First(),
            TotalFileCount = (long)(snapshot.Summary?.TotalFilesProcessed ?? 0),
            TotalBytes = (long)(snapshot.Summary?.TotalBytesProcessed ?? 0)
        };
    }

    /// <summary>
    /// False when the repository is damaged, missing or does not open with the password; a failure
    /// to reach it throws.
    /// </summary>
    public async Task<bool> CheckIntegrityAsync(SecureString password, Location location, CancellationToken ct)
    {
        var (repository, environment) = GetRepository(location);

        var result = await new ResticApi.CheckCommand(_resticPath, repository, password, environment).Run(ct);
        if (result.IsSuccess)
            return true;

        if (result.Message is { NumErrors: > 0 } ||
            result.ExitCode is ResticApi.ExitCode.RepositoryNotFound or ResticApi.ExitCode.WrongPassword)
            return false;

        throw CreateException(result);
    }

    /// <summary>
    /// restic keeps only the snapshot just made; the data of the others is removed when the
    /// repository has grown too large for the data it holds.
    /// </summary>
    private async Task RemoveOldSnapshots(string repository, SecureString password, IDictionary<string, string> environment,
        string? snapshotId, double maxBackupToRestoreSizeRatio, CancellationToken ct)
    {
        var snapshots = await new ResticApi.SnapshotsCommand(_resticPath, repository, password, environment).Run(ct);
        ThrowOnFailure(snapshots);

        var latest = snapshots.Message?.FirstOrDefault(s => s.Id == snapshotId) ?? snapshots.Message?.MaxBy(s => s.Time);
        foreach (var snapshot in snapshots.Message ?? [])
        {
            if (snapshot == latest)
                continue;

            ThrowOnFailure(await new ResticApi.ForgetCommand(_resticPath, repository, password, snapshot.Id, environment).Run(ct));
        }

        var restoreSize = (double)(latest?.Summary?.TotalBytesProcessed ?? 0);
        if (await GetRepositorySize(repository, password, environment, ct) > restoreSize * maxBackupToRestoreSizeRatio)
        {
            ThrowOnFailure(await new ResticApi.PruneCommand(_resticPath, repository, password, environment).Run(ct));
        }
    }

    private async Task<ResticApi.SnapshotInfo?> GetLatestSnapshot(string repository, SecureString password,
        IDictionary<string, string> environment, CancellationToken ct)
    {
        var result = await new ResticApi.SnapshotsCommand(_resticPath, repository, password, environment) { SnapshotId = "latest" }.Run(ct);
        ThrowOnFailure(result);
        return result.Message?.FirstOrDefault();
    }

    private async Task<long> GetRepositorySize(string repository, SecureString password, IDictionary<string, string> environment,
        CancellationToken ct)
    {
        var result = await new ResticApi.StatsCommand(_resticPath, repository, password, environment).Run(ct);
        ThrowOnFailure(result);
        return (long)(result.Message?.TotalSize ?? 0);
    }

    /// <summary>
    /// The filters are paths below the source path, separated by <see cref="Path.PathSeparator"/>;
    /// restic gets them as absolute patterns.
    /// </summary>
    private string? WriteExcludeFile(string sourcePath, string? excludeFilters)
    {
        var filters = excludeFilters?.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? [];
        if (filters.Length == 0)
            return null;

        Directory.CreateDirectory(_dataPath);
        var excludeFile = Path.Combine(_dataPath, $"exclude-{Guid.NewGuid():N}.txt");
        File.WriteAllLines(excludeFile, filters.Select(filter => Path.Combine(sourcePath, filter)));
        return excludeFile;
    }

    /// <summary>
    /// The storage location becomes restic's repository and the environment that grants access to
    /// it: the Azure container; or, with a storage URL, the container on that REST server, the
    /// account and SAS token as its credentials; or the container's folder in a storage folder.
    /// </summary>
    private (string Repository, IDictionary<string, string> Environment) GetRepository(Location location)
    {
        var environment = new Dictionary<string, string> { ["RESTIC_CACHE_DIR"] = Path.Combine(_dataPath, "Cache") };
        if (_storageUrl is null)
        {
            environment["AZURE_ACCOUNT_NAME"] = location.AccountName;
            environment["AZURE_ACCOUNT_SAS"] = location.SasToken;
            environment["AZURE_ENDPOINT_SUFFIX"] = location.EndpointSuffix;
            return ($"azure:{location.ContainerId}:/", environment);
        }

        if (Uri.TryCreate(_storageUrl, UriKind.Absolute, out var url) && url.Scheme is "http" or "https")
        {
            var credentials = $"{location.AccountName}:{Uri.EscapeDataString(location.SasToken)}";
            return ($"rest:{url.Scheme}://{credentials}@{url.Authority}{url.AbsolutePath.TrimEnd('/')}/{location.ContainerId}/", environment);
        }

        return (Path.Combine(_storageUrl, location.ContainerId), environment);
    }

    private static void ThrowOnFailure(ResticApi.Result result)
    {
        if (!result.IsSuccess)
            throw CreateException(result);
    }

    private static CustomBackupException CreateException(ResticApi.Result result)
    {
        var message = result.ErrorText is { Length: > 0 } text ? text : $"restic has failed with exit code {result.ExitCode}";
        return result.ExitCode is ResticApi.ExitCode.WrongPassword or ResticApi.ExitCode.RepositoryNotFound
            ? new CustomBackupException(backup => [new BackupCorruptedError(backup)], message)
            : new CustomBackupException(backup => [new UnknownError(backup, message)], message);
    }
}
