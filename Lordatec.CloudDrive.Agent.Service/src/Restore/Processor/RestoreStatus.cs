/*
 * Builds a reporting snapshot of an active restore: its target path, its warning, and one
 * StageStatus per stage, with the stage returned by GetActiveStage flagged as current.
 */
namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    public sealed class RestoreStatus
    {
        public required string TargetPath { get; init; }

        public required IReadOnlyList<StageStatus> Stages { get; init; }

        public RestoreWarning Warning { get; init; }

        public bool HasError => Stages.Any(s => s.Error != null);

        public static RestoreStatus From(ActiveRestore restore)
        {
            var activeStage = restore.GetActiveStage();

            return new RestoreStatus
            {
                TargetPath = restore.TargetPath,
                Stages = restore.Stages.Select(stage => StageStatus.From(stage, stage == activeStage)).ToArray(),
                Warning = restore.Warning
            };
        }
    }
}
