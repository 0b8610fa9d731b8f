/*
 * A restore stage that stops the upload loop and reports success once stopping finishes. Its
 * rollback, a StartUploadStage with CompleteOnError, restarts uploading and counts as completed
 * even if it records an error.
 */
using Lordatec.CloudDrive.Agent.Service.Upload;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    public sealed class StopUploadStage : RestoreStage
    {
        public sealed class Handler : ExecuteRestoreStageHandler<StopUploadStage>
        {
            public Handler(
                IRepository<ActiveRestore> restores,
                IPublisher publisher,
                UploadLoop uploadLoop,
                ILogger<Handler> log) : base(restores, publisher, log)
            {
                _uploadLoop = uploadLoop;
            }

            private readonly UploadLoop _uploadLoop;

            protected override async Task<RestoreError> PerformStage(ExecuteRestoreStageRequest<StopUploadStage> request, CancellationToken cancellationToken)
            {
                // Because Stop is awaited, the stage completes only after the task returned by
                // Stop has finished.
                await _uploadLoop.Stop();
                return null;
            }
        }


        public override ExecuteRestoreStageRequest CreateRequest(ActiveRestore activeRestore)
        {
            return new ExecuteRestoreStageRequest<StopUploadStage>
            {
                StageId = Id
            };
        }

        public override RestoreStage CreateRollbackStage(ActiveRestore activeRestore)
        {
            // Unlike ShutDownVistaSoftStage, this stage returns a rollback stage whatever the
            // restore's state.
            return new StartUploadStage { CompleteOnError = true };
        }
    }
}
