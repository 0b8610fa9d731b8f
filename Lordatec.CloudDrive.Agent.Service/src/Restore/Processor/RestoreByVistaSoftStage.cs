using System.Threading;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.Framework;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   A <see cref="RestoreStage"/> which restores the database and images.
    /// </summary>
    public sealed class RestoreByVistaSoftStage
        : RestoreStage
    {
        /// <summary>
        ///   The <see cref="ExecuteRestoreStageRequest"/> for the <see cref="RestoreByVistaSoftStage"/>.
        /// </summary>
        public class Request
            : ExecuteRestoreStageRequest<RestoreByVistaSoftStage>
        {
            /// <summary>
            ///   Gets the path where the restore should be written.
            /// </summary>
            public required string TargetPath { get; init; }
        }


        /// <summary>
        ///   The <see cref="ExecuteRestoreStageHandler"/> for the <see cref="RestoreByVistaSoftStage"/>.
        /// </summary>
        public sealed class Handler
            : ExecuteRestoreStageHandler<RestoreByVistaSoftStage, RestoreByVistaSoftStage.Request>
        {
            private readonly IRestoreVistaSoft _vistaSoftRestore;
            private readonly IServiceScopeFactory _scopes;

            /// <summary>
            ///   Creates a new <see cref="Handler"/>.
            /// </summary>
            /// <param name="restores">
            ///   The document repository which contains the <see cref="ActiveRestore"/> which must be upserted.
            /// </param>
            /// <param name="publisher">
            ///   The mediat which is used to publish notifications about completed restore stages.
            /// </param>
            /// <param name="vistaSoftRestore">
            ///   The service which is used for restoring the database and videos to the restored target path.
            /// </param>
            /// <param name="scopes">
            ///   The <see cref="IServiceScopeFactory"/> which is used to create new unit of works
            ///   for persisting operations.
            /// </param>
            /// <param name="log">
            ///   The logger used by the handler.
            /// </param>
            public Handler(IRepository<ActiveRestore> restores, IPublisher publisher, IRestoreVistaSoft vistaSoftRestore, IServiceScopeFactory scopes, ILogger<Handler> log)
                : base(restores, publisher, log)
            {
                _vistaSoftRestore = vistaSoftRestore;
                _scopes = scopes;
            }


            /// <inheritdoc />
            protected override async Task<RestoreError?> PerformStage(Request request, CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The handler saves the flag through the repository before returning, so a crash
                // during the restore still protects the downloads.
                await _scopes.SendAsync(new PreventRestoreCleanupRequest(), cancellationToken);
                (var error, var warning) = await _vistaSoftRestore.RestoreAsync(request.TargetPath, cancellationToken);

                var activeRestore = await LoadActiveRestore();
                // A warning is kept even when the restore also fails.
                activeRestore.Warning = warning;

                // The physical disk might have a corrupted state now, so the downloaded files
                // must not be cleaned when the restore is rolled back
                if (error == null || error is IOError)
                {
                    // On success or on an IOError the downloads stay protected. In the IO case the
                    // disk might be partly written.
                    return error;
                }

                // Any other error is taken to have left the disk untouched, so the rollback may
                // delete the downloads again.
                activeRestore.CanDeleteDownloads = true;
                return error;
            }
        }


        /// <inheritdoc />
        public override ExecuteRestoreStageRequest CreateRequest(ActiveRestore activeRestore)
        {
            return new Request
            {
                StageId = Id,
                TargetPath = activeRestore.TargetPath,
            };
        }
    }
}
