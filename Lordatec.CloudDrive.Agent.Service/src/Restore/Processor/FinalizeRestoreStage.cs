using System.Threading;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.Framework;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   A <see cref="RestoreStage"/> which completes a restore on the cloud agent.
    /// </summary>
    public sealed class FinalizeRestoreStage
        : RestoreStage
    {
        /// <summary>
        ///   The <see cref="ExecuteRestoreStageRequest"/> for the <see cref="FinalizeRestoreStage"/>.
        /// </summary>
        public sealed class Request
            : ExecuteRestoreStageRequest<FinalizeRestoreStage>
        {
            /// <summary>
            ///   The ID of the cloud restore on the CloudAgent.
            /// </summary>
            public required string CloudRestoreId { get; init; }
        }


        /// <summary>
        ///   The <see cref="ExecuteRestoreStageHandler"/> for the <see cref="FinalizeRestoreStage"/>.
        /// </summary>
        public sealed class Handler
            : ExecuteRestoreStageHandler<FinalizeRestoreStage, Request>
        {
            private readonly IFinalizeRestore _finalizeRestore;

            /// <summary>
            ///   Creates a new <see cref="Handler"/>.
            /// </summary>
            /// <param name="restores">
            ///   The document repository which contains the <see cref="ActiveRestore"/> which must be upserted.
            /// </param>
            /// <param name="publisher">
            ///   The mediat which is used to publish notifications about completed restore stages.
            /// </param>
            /// <param name="finalizeRestore">
            ///   The service which is used to finalize the restore within the web api of the CloudAgent.
            /// </param>
            /// <param name="log">
            ///   The logger used by the handler.
            /// </param>
            public Handler(IRepository<ActiveRestore> restores, IPublisher publisher, IFinalizeRestore finalizeRestore, ILogger<Handler> log)
                : base(restores, publisher, log)
            {
                _finalizeRestore = finalizeRestore;
            }


            /// <inheritdoc />
            protected override async Task<RestoreError?> PerformStage(Request request, CancellationToken cancellationToken)
            {
                // CancellationToken.None makes the cloud finalization run even during
                // cancellation, because it also serves as the rollback of PrepareRestoreStage.
                await _finalizeRestore.FinalizeRestoreAsync(request.CloudRestoreId, CancellationToken.None);

                var activeRestore = await LoadActiveRestore();
                // Clearing the ID keeps PrepareRestoreStage from adding a second finalize when a
                // later cancel builds the rollback list.
                activeRestore.CloudRestoreId = null;
                return null;
            }
        }


        /// <inheritdoc />
        public override ExecuteRestoreStageRequest CreateRequest(ActiveRestore activeRestore)
        {
            var cloudRestoreId = activeRestore.CloudRestoreId;
            Check.State(cloudRestoreId != null, $"{nameof(cloudRestoreId)} != null");

            return new Request
            {
                StageId = Id,
                CloudRestoreId = cloudRestoreId,
            };
        }
    }
}
