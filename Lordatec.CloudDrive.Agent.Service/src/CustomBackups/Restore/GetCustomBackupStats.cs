/*
 * Answers a MediatR request for a custom backup's storage statistics. The handler gets a restore
 * SAS URI for the statistics database, passes it with the backup to the storage's GetStatsAsync,
 * and copies the path, total bytes and total file count into a CustomBackupStatsInfo. A
 * CustomBackupException is logged together with each of its nested errors and then rethrown to the
 * caller. Other exceptions pass through without being logged here.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public sealed class GetCustomBackupStats
{
    // ReSharper disable once MemberHidesStaticFromOuterClass
    public sealed class Request : IRequest<CustomBackupStatsInfo>
    {
        public required CustomBackupInfo Backup { get; init; }
    }

    public sealed class Handler : IRequestHandler<Request, CustomBackupStatsInfo>
    {
        private readonly IGetRestoreSasUri _getSas;
        private readonly CustomBackupStorage _storage;
        private readonly ILogger _logger;

        public Handler(IGetRestoreSasUri getSas, CustomBackupStorage storage, ILogger<Handler> logger)
        {
            _getSas = getSas;
            _storage = storage;
            _logger = logger;
        }

        public async Task<CustomBackupStatsInfo> Handle(Request request, CancellationToken ct)
        {
            var backup = request.Backup;

            try
            {
                var sasUri = await _getSas.GetRestoreSasUri(backup.Uid, IGetRestoreSasUri.Purpose.StatisticsDatabase, ct);
                // A null URI is turned into a CustomBackupException, so it is logged by the catch
                // block below like any other storage failure.
                if (sasUri is null)
                {
                    // this should never happen because we are called from RESTORE page...
                    throw new CustomBackupException(_ => [], "The cloud backup storage is not available!");
                }

                var stats = await _storage.GetStatsAsync(backup, sasUri, ct);
                return new()
                {
                    Path = stats.Path,
                    UsedBytes = stats.TotalBytes,
                    FileCount = stats.TotalFileCount,
                };
            }
            catch (CustomBackupException ex)
            {
                _logger.ErrorFormat("Failed to get statistics for custom backup '{0}' with UID '{1}': {2}", backup.Name, backup.Uid, ex.Message);

                foreach (var error in ex.GetErrors(backup))
                {
                    _logger.ErrorFormat("Nested error message: {0}", error.GetMessage());
                }

                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
    }
}
