namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// What happened to a watched file.
/// </summary>
public enum SourceFileUpdateType
{
    Added,
    Changed,
    Removed
}
