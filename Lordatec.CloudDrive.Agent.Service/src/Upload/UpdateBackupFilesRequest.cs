/*
 * Carries a map from path name to an optional source file and its upload info; the second
 * constructor fills that map with no source files, so the handler reads each one itself.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class UpdateBackupFilesRequest
    : IRequest<int>
{
    public UpdateBackupFilesRequest(Dictionary<string, (SourceFile?, UploadInfo uploadInfo)> updates)
    {
        Updates = updates;
    }

    public UpdateBackupFilesRequest(Dictionary<string, UploadInfo> updates)
    {
        Updates = updates.ToDictionary(
            entry => entry.Key,
            entry => new ValueTuple<SourceFile?, UploadInfo>(null, entry.Value));
    }

    public Dictionary<string, (SourceFile?, UploadInfo uploadInfo)> Updates { get; }
}
