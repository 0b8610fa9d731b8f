/*
 * Controls the upload queue and whether uploads run. Clearing deletes all backup records and
 * resets the upload cache; building the initial queue streams every monitored file in batches of
 * 100 through the source file update request; activation switches file monitoring and the upload
 * loop on or off together.
 */
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class UploadControl
{
    private readonly IMonitorSourceFiles _sourceFiles;

    private readonly UploadLoop _upload;

    private readonly IRepository<BackupFile> _backups;

    private readonly IPublisher _publisher;

    private readonly IServiceScopeFactory _scopes;

    private readonly CurrentUploadCache _currentUploadCache;

    public UploadControl(
        IRepository<BackupFile> backups,
        IMonitorSourceFiles sourceFiles,
        UploadLoop upload,
        IPublisher publisher,
        IServiceScopeFactory scopes,
        CurrentUploadCache currentUploadCache)
    {
        _sourceFiles = sourceFiles;
        _upload = upload;
        _backups = backups;
        _publisher = publisher;
        _scopes = scopes;
        _currentUploadCache = currentUploadCache;
    }

    public async Task ClearQueue(CancellationToken ct)
    {
        // Deletion is given CancellationToken.None so it cannot be interrupted; only publishing
        // the cleared cache honours the token.
        await _backups.DeleteAllAsync(CancellationToken.None);
        await _publisher.Publish(_currentUploadCache.Clear(), ct);
    }

    public async Task CreateInitialQueue(CancellationToken ct)
    {
        // Chunk(100) splits the stream into batches, e.g. 250 files become requests of 100, 100
        // and 50.
        foreach (var files in _sourceFiles.EnumerateAllFiles(ct).Chunk(100))
        {
            try
            {
                ct.ThrowIfCancellationRequested();

                // Any exception from a batch, cancellation included, is swallowed, so one failing
                // batch does not stop the remaining ones.
                await _scopes.SendAsync(new UpdateSourceFilesRequest { Updates = files.ToList() }, ct);
            }
            catch (Exception)
            {
            }
        }
    }

    public void ActivateUploads()
    {
        _sourceFiles.EnableFileMonitoring(true);
        _upload.Start();
    }

    public void DeactivateUploads()
    {
        // The task returned by Stop is not awaited, so the loop may still be finishing when
        // monitoring is switched off.
        _upload.Stop();
        _sourceFiles.EnableFileMonitoring(false);
    }
}
