/*
 * Applies upload progress to stored backup file records. For each path it loads the record or
 * creates a new one, refreshes it from the supplied or freshly read source file and the upload
 * info, and saves it when it changed or is new. It returns how many records were saved and signals
 * new uploads when that count is above zero.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Common.Documents;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class UpdateBackupFilesHandler : IRequestHandler<UpdateBackupFilesRequest, int>
{
    private readonly IRepository<BackupFile> _backups;

    private readonly NewUploadsNotifier _newUploadsNotifier;

    private readonly Framework.Common.Logging.ILogger _logger;

    private readonly IAccessSourceFile _sourceFiles;

    public UpdateBackupFilesHandler(IRepository<BackupFile> backups, IAccessSourceFile sourceFiles, NewUploadsNotifier newUploadsNotifier, ILogger<UpdateBackupFilesHandler> logger)
    {
        _backups = backups;
        _newUploadsNotifier = newUploadsNotifier;
        _logger = logger;
        _sourceFiles = sourceFiles;
    }

    public async Task<int> Handle(UpdateBackupFilesRequest request, CancellationToken ct)
    {
        var findings = 0;

        foreach (var (pathName, (sourceFile, uploadInfo)) in request.Updates)
        {
            ct.ThrowIfCancellationRequested();

            var file = await _backups.GetByPathName(pathName);
            var fileExisted = file != null;

            if (file == null)
            {
                file = new BackupFile { PathName = pathName };
            }

            // When the request carries no source file for this path, it is read from the source
            // side by path name.
            var actualSourceFile = sourceFile ?? await _sourceFiles.GetFileAsync(pathName);

            // The integrity update runs first because || evaluates its left side first; a new
            // record is saved even when that update reports no change.
            if (file.UpdateFromIntegrityCheckIfNecessary(actualSourceFile, uploadInfo, _logger) || !fileExisted)
            {
                findings++;
                await _backups.UpsertAsync(file);
            }
        }

        if (findings > 0)
        {
            _newUploadsNotifier.NotifyNewUploadsAvailable();
        }

        return findings;
    }
}
