using System;
using System.Collections.Generic;
using System.Linq;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   Describes a restore that is currently in progress.
    /// </summary>
    public sealed class ActiveRestore
        : IDocument
    {
        /// <summary>
        ///   The ID of the <see cref="ActiveRestore"/> document.
        /// </summary>
        public const string DefaultId = "1";

        /// <inheritdoc />
        public string Id => DefaultId;

        /// <summary>
        ///   Gets the target path of the local drive which will receive the restore.
        /// </summary>
        public required string TargetPath { get; init; }

        /// <summary>
        ///   Gets whether the restore is finished.
        /// </summary>
        public bool IsFinished => Stages.All(s => s.State != RestoreStageState.NotCompleted);

        /// <summary>
        ///   Gets whether the restore was canceled.
        /// </summary>
        public bool IsCanceled => Stages.Any(s => s.State == RestoreStageState.Canceled);

        /// <summary>
        ///   Gets whether a stage in the restore had an error,
        ///   requiring a rollback.
        /// </summary>
        public bool HasError => Stages.Any(s => s.Error != null);

        /// <summary>
        ///   Gets the ID of the restore transaction on the cloud agent or <c>null</c>
        ///   if the restore didn't start there yet.
        /// </summary>
        public string? CloudRestoreId { get; set; }

        /// <summary>
        ///   Gets whether VistaSoft must be started as part of the restore.
        /// </summary>
        public bool VistaSoftMustBeStarted { get; set; } = true;

        /// <summary>
        ///   Gets or sets a warning that happened while performing a restore.
        /// </summary>
        public RestoreWarning? Warning { get; set; }

        /// <summary>
        ///   Gets whether the downloaded backup files might be deleted as part
        ///   whether a restore rollback.
        /// </summary>
        /// <remarks>
        ///   Deletion of restored files is prohibited after the restore phase on
        ///   disk might already be in an unknown state.
        ///   It will be set to <c>true</c> again when the files are fully restored
        ///   so that a rollback can be fully performed.
        /// </remarks>
        public bool CanDeleteDownloads { get; set; } = true;

        /// <summary>
        ///   The UID of the restored VistaSoft database which must be known before the
        ///   restore is finalized in the cloud.
        /// </summary>
        public Guid? VistaSoftDataUid { get; set; }

        /// <summary>
        ///   Gets the list of <see cref="RestoreStage"/> that must
        ///   be executed in order to perform the restore.
        /// </summary>
        public IReadOnlyList<RestoreStage> Stages { get; private set; } = new List<RestoreStage>
        {
            new StopUploadStage(),
            new PrepareRestoreStage(),
            new ShutDownVistaSoftStage(),
            new DownloadFilesStage(),
            new RestoreByVistaSoftStage(),
            new StartVistaSoftStage(),
            new FinalizeRestoreStage(),
            new StartUploadStage(),
        };

        /// <summary>
        /// The private constructor forces callers through CreateInitial, so every new record starts
        /// with the full stage list and the default flags.
        /// </summary>
        private ActiveRestore() { }

        /// <summary>
        ///   Creates the initial record which can be used to start
        ///   a new restore.
        /// </summary>
        /// <param name="targetPath">
        ///   The physical target path where the restore must be stored.
        /// </param>
        /// <returns>
        ///   The created <see cref="ActiveRestore"/> record.
        /// </returns>
        public static ActiveRestore CreateInitial(string targetPath)
        {
            // The stage list and flags come from the property initializers, so only the target
            // path differs between new records.
            var result = new ActiveRestore
            {
                TargetPath = targetPath,
            };

            return result;
        }

        /// <summary>
        ///   Gets the currently active <see cref="RestoreStage"/>.
        /// </summary>
        /// <returns>
        ///   The <see cref="RestoreStage"/> that must be processed next or
        ///   <c>null</c> if the restore is completed.
        /// </returns>
        public RestoreStage? GetActiveStage()
        {
            // Stages run strictly in list order, so the first stage that is not completed is
            // always the next one; a completed or canceled stage is never picked again.
            return Stages.FirstOrDefault(s => s.State == RestoreStageState.NotCompleted);
        }

        /// <summary>
        ///   Creates a request for performing the <see cref="GetActiveStage">active stage</see>.
        /// </summary>
        /// <returns>
        ///   The <see cref="ExecuteRestoreStageRequest"/> which can be send to the pipeline 
        ///   in order to continue the restore process.
        /// </returns>
        public ExecuteRestoreStageRequest CreateRequest()
        {
            var activeStage = GetActiveStage();
            // Calling this on a finished restore is a state error rather than returning nothing,
            // so callers must check IsFinished first.
            Check.State(activeStage != null, $"{nameof(activeStage)} != null");
            return activeStage.CreateRequest(this);
        }

        /// <summary>
        ///   Cancels the restore and starts a rollback to the old state.
        /// </summary>
        public void Cancel()
        {
            // A second cancel or a cancel after completion is rejected, because the stage list
            // would otherwise be rebuilt around an already rewritten rollback list.
            Check.State(!IsFinished && !IsCanceled, "Restore was completed or already cancelled");

            var activeStage = GetActiveStage();
            Check.State(activeStage != null, $"{nameof(activeStage)} != null");
            // The active stage is marked canceled first, so the TakeWhile below keeps it as the
            // last kept stage and IsCanceled becomes true.
            activeStage.Cancel();

            // Determine the outdated stages which must be rolled back
            var outdatedStages = Stages
                .TakeWhile(s => s.State != RestoreStageState.NotCompleted)
                .ToList();

            // Rollbacks run in reverse order of the original stages, so the latest work is undone
            // first. Stages that need no rollback return null and are dropped.
            var rollbackStages = outdatedStages
                .AsEnumerable()
                .Reverse()
                .Select(s => s.CreateRollbackStage(this))
                .WhereNotNull();

            // All stages that were still pending after the canceled one are discarded; the list
            // becomes the kept stages followed by their rollback stages. For example, a cancel
            // during DownloadFiles keeps the first four stages and appends cleanup and finalize
            // rollbacks when they apply.
            Stages = outdatedStages.Concat(rollbackStages).ToList();
        }
    }
}
