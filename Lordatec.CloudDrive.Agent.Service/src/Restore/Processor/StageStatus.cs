/*
 * Captures one stage's type, state, error and optional info message for status reporting, together
 * with whether it is the stage currently being processed.
 */
namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    public sealed class StageStatus
    {
        public required Type StageType { get; init; }

        public required RestoreStageState State { get; init; }

        /// <summary>
        /// Whether this stage is currently being processed.
        /// </summary>
        public required bool IsCurrent { get; init; }

        public RestoreError Error { get; init; }

        public Func<string> InfoMessage { get; init; }

        public bool HasError => Error != null;

        public static StageStatus From(RestoreStage stage, bool isCurrent)
        {
            return new StageStatus
            {
                StageType = stage.GetType(),
                State = stage.State,
                IsCurrent = isCurrent,
                Error = stage.Error,
                InfoMessage = stage.CreateInfoMessage()
            };
        }
    }
}
