namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// The source paths that do not exist, reported as permanent path errors.
/// </summary>
public interface IProvideInvalidPaths
{
    List<PathError> GetInvalidPaths();
}
