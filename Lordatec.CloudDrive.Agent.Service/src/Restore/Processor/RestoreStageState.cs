namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    /// A stage is pending until it is completed (with or without an error) or canceled.
    /// </summary>
    public enum RestoreStageState
    {
        NotCompleted,
        Completed,
        Canceled
    }
}
