namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

/// <summary>
/// A stage with an optional fraction. Instances come only from Started, Canceled or Advanced, so a
/// stage and its progress always match.
/// </summary>
public record struct SynchronizationProgress
{
    /// <summary>
    /// started - synchronization (possible rather connecting) is started
    /// </summary>
    public static readonly SynchronizationProgress Started = new(SynchronizationStage.Starting, null);

    /// <summary>
    /// cancelled - cancellation is triggered
    /// </summary>
    public static readonly SynchronizationProgress Canceled = new(SynchronizationStage.Canceled, null);

    /// <summary>
    /// The constructor is private so that Starting and Canceled cannot carry a progress value.
    /// </summary>
    private SynchronizationProgress(SynchronizationStage stage, double? progress)
    {
        Stage = stage;
        Progress = progress;
    }

    /// <summary>
    /// preparing / synchronizing / cleanup - currently comparing lists to decide what to do
    /// </summary>
    public static SynchronizationProgress Advanced(SynchronizationStage stage, double? progress)
    {
        // The progress value is not range-checked here. Callers decide its scale.
        Check.Argument(stage is SynchronizationStage.Preparing or SynchronizationStage.Synchronizing or SynchronizationStage.Cleanup, "Stage must be Preparing, Synchronizing or Cleanup!");
        return new SynchronizationProgress(stage, progress);
    }

    /// <summary>
    /// The current stage of the synchronization process
    /// </summary>
    public SynchronizationStage Stage { get; }

    /// <summary>
    /// The progress of the stage, <c>null</c> if no progress information is available
    /// </summary>
    public double? Progress { get; }
}
