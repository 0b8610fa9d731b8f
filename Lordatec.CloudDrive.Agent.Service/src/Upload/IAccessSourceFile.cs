namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// Finds the source file of a path name; null when no watched source holds it.
/// </summary>
public interface IAccessSourceFile
{
    Task<SourceFile?> GetFileAsync(string pathName);
}
