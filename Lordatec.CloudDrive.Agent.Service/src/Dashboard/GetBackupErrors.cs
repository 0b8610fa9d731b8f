/*
 * Returns the errors of one type, taken from one of three sources. Custom-backup errors
 * (IsVistaSoftError false) come from the stored synchronization failures, path errors from the
 * invalid-path provider, and all others from the backup file repository's upload errors. The error
 * type is matched as a full .NET type name. Custom and upload lists are capped at MaxErrorCount,
 * and the path list is not.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.Documents;
using MediatR;


namespace Lordatec.CloudDrive.Agent.Service.Dashboard;

public static class GetBackupErrors
{
    public const Int32 MaxErrorCount = 200;
    
    public sealed class Request(Boolean isVistaSoftError, String errorType) : IRequest<List<BackupErrorBase>> {
        public Boolean IsVistaSoftError { get; } = isVistaSoftError;
        public String ErrorType { get; } = errorType;
    }

    public sealed class Handler(IBackupFileRepository backupFiles, 
                                IProvideInvalidPaths invalidPathProvider,
                                IRepository<SynchronizationFailure> failures,
                                CurrentUploadCache currentUploadCache)
        : IRequestHandler<Request, List<BackupErrorBase>> {

        private readonly IBackupFileRepository    _backupFiles = backupFiles;
        private readonly IProvideInvalidPaths     _invalidPathProvider = invalidPathProvider;
        private readonly IRepository<SynchronizationFailure> _failures = failures;
        private readonly CurrentUploadCache  _currentUploadCache = currentUploadCache;
        
        public async Task<List<BackupErrorBase>> Handle(Request request, CancellationToken ct) {
            var isCustomError =  !request.IsVistaSoftError;
            if (isCustomError) {
                var failures = await _failures.Find().ToListAsync(ct);
                // Errors from all backups are flattened and filtered by runtime type name, then
                // sorted newest first before the cap, so the 200 most recent of that type are
                // returned.
                return failures.SelectMany(f => f.Errors)
                               .Where(error => error.GetType().FullName == request.ErrorType)
                               .OrderByDescending(error => error.OccurredAt)
                               .Cast<BackupErrorBase>()
                               .Take(MaxErrorCount)
                               .ToList();
            }
            var isPathError = request.ErrorType == typeof(PathError).FullName;
            if ( isPathError ) {
                return _invalidPathProvider.GetInvalidPaths()
                                           .OrderByDescending(e => e.OccurredAt)
                                           .Cast<BackupErrorBase>()
                                           .ToList();
            }
            
            var errors = (await _backupFiles.GetUploadErrorsOfTypeAsync(request.ErrorType, MaxErrorCount)).ToList();
            // The upload errors just read are also passed to the upload cache under the same type
            // key.
            _currentUploadCache.UpdateErrors(request.ErrorType, errors);
            return errors.Cast<BackupErrorBase>()
                         .ToList();
        }
    }
}
