namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// Why the uploads are initialized again: a new data root clears the queue, changed institutions
/// only rescan.
/// </summary>
public enum UploadsInitializationCause
{
    ServerConfigChanged,
    InstitutionConfigChanged
}
