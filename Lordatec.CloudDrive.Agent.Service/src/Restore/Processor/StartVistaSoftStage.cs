/*
 * A restore stage that starts VistaSoft, either as a regular step or, with CompleteOnError set, as
 * the rollback created by ShutDownVistaSoftStage. On success the handler clears the restore's
 * VistaSoftMustBeStarted flag and stores on the stage whether encryption should be activated.
 * CreateInfoMessage turns that value into a user hint.
 */
using Lordatec.Framework;
using Lordatec.Framework.Common;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    public sealed class StartVistaSoftStage : RestoreStage
    {
        public sealed class Request : ExecuteRestoreStageRequest<StartVistaSoftStage>
        {
            public required bool IsRollback { get; init; }
        }


        public sealed class Handler : ExecuteRestoreStageHandler<StartVistaSoftStage, Request>
        {
            public Handler(
                IRepository<ActiveRestore> restores,
                IPublisher publisher,
                IStartupVistaSoft vistaSoft,
                ILogger<Handler> log) : base(restores, publisher, log)
            {
                _vistaSoft = vistaSoft;
            }

            private readonly IStartupVistaSoft _vistaSoft;

            protected override async Task<RestoreError> PerformStage(
                Request request,
                CancellationToken cancellationToken)
            {
                // A rollback start ignores the caller's token, so cancelling the restore cannot
                // prevent VistaSoft from being started again.
                var (error, encryptionShouldBeActivated) = await _vistaSoft.StartUpAsync(
                    request.IsRollback ?
                    CancellationToken.None :
                    cancellationToken);

                if (error != null)
                {
                    return error;
                }

                // Check.State enforces that a successful start always reports the encryption flag.
                Check.State(encryptionShouldBeActivated.HasValue, "encryptionShouldBeActivated.HasValue");

                var restore = await LoadActiveRestore();

                // Clearing the flag means ShutDownVistaSoftStage.CreateRollbackStage will not
                // schedule another start.
                restore.VistaSoftMustBeStarted = false;

                // The value is written to the stage inside the loaded restore. Single requires
                // that the restore holds exactly one StartVistaSoftStage.
                restore.
                    Stages.
                    OfType<StartVistaSoftStage>().
                    Single().
                    ShouldActivateEncryption = encryptionShouldBeActivated.Value;

                return null;
            }
        }


        public bool ShouldActivateEncryption { get; set; }

        public override ExecuteRestoreStageRequest CreateRequest(ActiveRestore activeRestore)
        {
            return new Request
            {
                StageId = Id,
                IsRollback = CompleteOnError
            };
        }

        public override Func<string> CreateInfoMessage()
        {
            if (!ShouldActivateEncryption)
            {
                return base.CreateInfoMessage();
            }

            return () => NativeLanguageSupport.Tr<StartVistaSoftStage>.Nls["VistaSoft encryption is not enabled, use the ServerManager to activate it again."];
        }
    }
}
