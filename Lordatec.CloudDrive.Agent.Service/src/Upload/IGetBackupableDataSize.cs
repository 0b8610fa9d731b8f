namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// The total size of the local data that is backed up.
/// </summary>
public interface IGetBackupableDataSize
{
    long GetDataSize(CancellationToken ct);
}
