namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// Bound from the "Upload" configuration section.
/// </summary>
public sealed class UploadOptions
{
    public const string Section = "Upload";

    /// <summary>
    ///     Number of attempts before treating a file as permanently failed.
    ///     Minimum is 2 (single failure is never permanent).
    ///     Higher values retry more aggressively before giving up.
    /// </summary>
    public int PermanentErrorThreshold { get; init; } = UploadError.PermanentErrorThreshold;
}
