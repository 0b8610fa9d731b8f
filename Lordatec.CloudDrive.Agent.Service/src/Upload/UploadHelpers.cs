namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// Helpers of the upload loop (imported statically by <see cref="RunUploadLoop"/>).
/// </summary>
public static class UploadHelpers
{
}
