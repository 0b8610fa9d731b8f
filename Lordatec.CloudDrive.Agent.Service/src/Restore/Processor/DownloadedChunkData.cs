using Lordatec.CloudDrive.Agent.Service.Cryptography;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   A chunk of a file which was downloaded as part of a restore.
    /// </summary>
    public class DownloadedChunkData
    {
        /// <summary>
        ///   Gets or sets the encrypted content of the chunk.
        /// </summary>
        public required Cryptogram Data { get; set; }

        /// <summary>
        ///   Gets or sets the hash of the encrypted content.
        /// </summary>
        public required string Hash { get; set; }
    }
}
