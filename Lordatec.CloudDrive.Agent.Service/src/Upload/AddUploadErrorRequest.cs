/*
 * Request message carrying the ID of a backup file and the upload error to record against it.
 */
using JetBrains.Annotations;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

[PublicAPI]
public sealed class AddUploadErrorRequest(string fileId, UploadError error) : IRequest
{
  public string FileId => fileId;

  public UploadError Error => error;
}
