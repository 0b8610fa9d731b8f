/*
 * Request message for a completed upload: the file ID, the upload info (null when the file is to
 * be treated as deleted in the cloud) and the uploaded byte count.
 */
using JetBrains.Annotations;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

[PublicAPI]
public sealed class CompleteUploadRequest(string fileId, UploadInfo? uploadInfo, long uploadSize) : IRequest
{
  public string FileId => fileId;

  public UploadInfo? UploadInfo => uploadInfo;

  public long UploadSize => uploadSize;
}
