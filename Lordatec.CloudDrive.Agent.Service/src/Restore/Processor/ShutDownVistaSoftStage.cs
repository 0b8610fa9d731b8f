/*
 * A restore stage that shuts down VistaSoft for the restore's target path and, when needed,
 * provides a stage that starts it again as rollback. CreateRequest puts the stage id and target
 * path into a Request. The Handler passes them to IShutdownVistaSoft and returns that service's
 * error, or null, as the stage result.
 */
namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    public sealed class ShutDownVistaSoftStage : RestoreStage
    {
        public sealed class Request : ExecuteRestoreStageRequest<ShutDownVistaSoftStage>
        {
            public required string TargetPath { get; init; }
        }

        public sealed class Handler(
            IRepository<ActiveRestore> restores,
            IPublisher publisher,
            IShutdownVistaSoft vistaSoft,
            ILogger<Handler> log) :
            ExecuteRestoreStageHandler<ShutDownVistaSoftStage, Request>(restores, publisher, log)
        {
            private readonly IShutdownVistaSoft _vistaSoft = vistaSoft;

            protected override async Task<RestoreError> PerformStage(Request request, CancellationToken cancellationToken)
            {
                return await _vistaSoft.ShutDownAsync(request.TargetPath, cancellationToken);
            }
        }


        public override ExecuteRestoreStageRequest CreateRequest(ActiveRestore activeRestore)
        {
            return new Request
            {
                StageId = Id,
                TargetPath = activeRestore.TargetPath
            };
        }


        /// <summary>
        /// Start VistaSoft, if needed.
        /// </summary>
        /// <returns>The rollback stage, or null when rollback is unnecessary.</returns>
        public override RestoreStage CreateRollbackStage(ActiveRestore activeRestore)
        {
            // No rollback stage is created when the restore does not have VistaSoftMustBeStarted
            // set.
            if (!activeRestore.VistaSoftMustBeStarted)
            {
                return null;
            }

            // CompleteOnError makes this stage count as completed even when the start fails.
            // StartVistaSoftStage also sends it as IsRollback, so the start runs without a
            // cancellation token.
            return new StartVistaSoftStage {CompleteOnError = true};
        }
    }
}
