using Lordatec.CloudDrive.Agent.Service.Cryptography;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// The cloud side of an upload: begin it, send its encrypted chunks, or delete the file.
/// </summary>
public interface IUploadFile
{
    Task<BeginUploadResult> BeginUploadAsync(string pathName, long payloadSize, int chunkSize, string fileHash,
                                             byte[] senderPublicKey, CancellationToken cancellationToken);

    /// <summary>
    /// Null when the cloud no longer knows the upload.
    /// </summary>
    Task<UploadInfo?> UploadChunkAsync(string uploadId, int chunk, string hashOfChunk, Cryptogram cryptogram,
                                       CancellationToken cancellationToken);

    Task DeleteAsync(string pathName, CancellationToken cancellationToken);
}
