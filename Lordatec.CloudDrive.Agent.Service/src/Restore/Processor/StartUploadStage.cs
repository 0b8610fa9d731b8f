/*
 * A restore stage that restarts the upload loop. StopUploadStage creates it as its rollback. Its
 * request carries only the stage id, and the handler starts the loop and reports success.
 */
using Lordatec.CloudDrive.Agent.Service.Upload;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    public sealed class StartUploadStage : RestoreStage
    {
        public sealed class Handler(
            IRepository<ActiveRestore> restores,
            IPublisher publisher,
            UploadLoop uploadLoop,
            ILogger<Handler> log) :
            ExecuteRestoreStageHandler<StartUploadStage>(restores, publisher, log)
        {
            private readonly UploadLoop _uploadLoop = uploadLoop;

            protected override Task<RestoreError> PerformStage(ExecuteRestoreStageRequest<StartUploadStage> request, CancellationToken cancellationToken)
            {
                _uploadLoop.Start();

                // Start is called synchronously and a null error is returned, so the stage counts
                // as succeeded as soon as Start returns.
                return Task.FromResult<RestoreError>(null);
            }
        }


        public override ExecuteRestoreStageRequest CreateRequest(ActiveRestore activeRestore)
        {
            return new ExecuteRestoreStageRequest<StartUploadStage>
            {
                StageId = Id
            };
        }
    }
}
