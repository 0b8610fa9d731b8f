using System.Threading;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.Framework;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   Processes a <see cref="PreventRestoreCleanupRequest"/>.
    /// </summary>
    public sealed class PreventRestoreCleanupHandler
        : IRequestHandler<PreventRestoreCleanupRequest>
    {
        private readonly IRepository<ActiveRestore> _restore;

        /// <summary>
        ///   Creates a new <see cref="PreventRestoreCleanupHandler"/>.
        /// </summary>
        /// <param name="restore">
        ///   The document repository which contains the <see cref="ActiveRestore"/> which must be upserted.
        /// </param>
        public PreventRestoreCleanupHandler(IRepository<ActiveRestore> restore)
        {
            _restore = restore;
        }

        /// <inheritdoc />
        public async Task Handle(PreventRestoreCleanupRequest request, CancellationToken cancellationToken)
        {
            var restore = await _restore.GetAsync(ActiveRestore.DefaultId);
            Check.State(restore != null, $"{nameof(restore)} != null");

            // This is stored in a separate request and scope so the flag is saved before VistaSoft
            // touches the disk, and survives even if the stage crashes.
            restore.CanDeleteDownloads = false;

            // Make sure the state is updated before we return
            await _restore.UpsertAsync(restore);
        }
    }
}
