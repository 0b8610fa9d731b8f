using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    /// Base for one step of a restore: holds its state and error, builds the request that runs it,
    /// and may supply a rollback step and a user message.
    /// </summary>
    public abstract class RestoreStage
    {
        public Guid Id { get; [UsedImplicitly] set; } = Guid.NewGuid();

        public RestoreStageState State { get; set; }

        public RestoreError Error { get; set; }

        /// <summary>
        /// If set, this stage will be regarded as completed when an error is set.
        /// </summary>
        public bool CompleteOnError { get; init; }

        public void Complete()
        {
            // Each transition is allowed only from NotCompleted, so a stage completes, fails or is
            // canceled at most once.
            Check.State(State == RestoreStageState.NotCompleted, "Stage is not pending");
            Error = null;
            State = RestoreStageState.Completed;
        }

        public void SetError(RestoreError error)
        {
            Check.State(State == RestoreStageState.NotCompleted, "Stage is not pending");
            Error = error;

            // Without CompleteOnError the stage keeps NotCompleted with an error set; with it the
            // stage counts as done despite the error.
            if (CompleteOnError)
            {
                State = RestoreStageState.Completed;
            }
        }

        public void Cancel()
        {
            Check.State(State == RestoreStageState.NotCompleted, "Stage is not pending");
            Error = null;
            State = RestoreStageState.Canceled;
        }

        public abstract ExecuteRestoreStageRequest CreateRequest(ActiveRestore activeRestore);


        /// <summary>
        /// Null means a failure here needs no rollback step.
        /// </summary>
        public virtual RestoreStage CreateRollbackStage(ActiveRestore activeRestore) => null;

        /// <summary>
        /// Might be overridden in inherited types.
        /// </summary>
        /// <returns>The function to retrieve the info message for the user, or null.</returns>
        public virtual Func<string> CreateInfoMessage() => null;
    }
}
