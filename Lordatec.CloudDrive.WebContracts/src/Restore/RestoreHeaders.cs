/*
 * Names of the custom HTTP headers that carry a chunk's hash, nonce, tag and sender public key
 * during restore.
 */
namespace Lordatec.CloudDrive.WebContracts.Restore;

public static class RestoreHeaders
{
    public const string ChunkHash = "Lordatec-CloudDrive-ChunkHash";
    public const string ChunkNonce = "Lordatec-CloudDrive-ChunkNonce";
    public const string ChunkTag = "Lordatec-CloudDrive-ChunkTag";
    public const string ChunkSenderPublicKey = "Lordatec-CloudDrive-ChunkSenderPublicKey";
}
