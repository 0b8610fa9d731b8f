/*
 * Builds one status record per custom backup by combining three sources: the backup list from the
 * repository, the stored synchronization failures, and the live progress held by the
 * synchronization control. All failures are loaded in one query and matched to backups in memory,
 * so the result follows the repository's backup order.
 */
using Lordatec.CloudDrive.Common.Documents;
using MediatR;


namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

public static class GetBackupStates
{
    public sealed class Request : IRequest<CustomBackupState[]>
    {
        
    }
    
    public sealed class Handler(
        CustomBackupRepository                                        repository,
        IRepository<Synchronization.SynchronizationFailure>           failures,
        CustomBackups.Synchronization.SynchronizationControl          control) : IRequestHandler<Request, CustomBackupState[]>
    {
        private readonly CustomBackupRepository                                        _repository = repository;
        private readonly IRepository<Synchronization.SynchronizationFailure>           _failures = failures;
        private readonly CustomBackups.Synchronization.SynchronizationControl          _control = control;

        public async Task<CustomBackupState[]> Handle(Request request, CancellationToken ct)
        {
            var backups  = await _repository.GetAllBackups(ct);
            var failures = await _failures.Find().ToListAsync(ct);

            return backups.Select(info =>
                          {
                              // Matched by backup UID. A backup with no stored failure gets null,
                              // and if several failures share a UID only the first in query order
                              // is used.
                              var failure = failures.FirstOrDefault(f => f.BackupUid == info.Uid);

                              return new CustomBackupState
                              {
                                  Info = info,
                                  SynchronizationFailure = failure,
                                  SynchronizationProgress = _control.GetProgressState(info.Uid)
                              };
                          })
                          .ToArray();
        }
    }
}
