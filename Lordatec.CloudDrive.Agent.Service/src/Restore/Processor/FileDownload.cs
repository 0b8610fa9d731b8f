using Lordatec.CloudDrive.Common.Documents;
using System;
using System.IO;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   Describes a file which must be downloaded from the cloud as part of a backup restore.
    /// </summary>
    public sealed class FileDownload
        : IDocument
    {
        /// <summary>
        ///   The ID of the CloudAgent's file record.
        /// </summary>
        public required string Id { get; init; }

        /// <summary>
        ///   Gets the relative path name of a file, using '/' as a directory seperator
        ///   and no leading '/'.
        /// </summary>
        public required string PathName { get; init; }

        /// <summary>
        ///   The content hash of the source file which is calculated by the agent
        ///   which creates the backup.
        /// </summary>
        public required string SourceFileHash { get; init; }

        /// <summary>
        ///   Gets the payload size of a file.
        /// </summary>
        public required long PayloadSize { get; init; }

        /// <summary>
        ///   Gets the chunk size which is used to split / assemble a
        ///   file during transfer.
        /// </summary>
        public required long ChunkSize { get; init; }

        /// <summary>
        ///   Gets the chunks of a file based on the payload size and chunk size.
        /// </summary>
        public int ChunkCount => (int)(PayloadSize / ChunkSize + (PayloadSize % ChunkSize > 0 ? 1 : 0));

        /// <summary>
        ///   Gets a value indicating whether the file was already downloaded or not.
        /// </summary>
        public bool IsDownloaded { get; set; }
        
        /// <summary>
        ///   Gets the public key of the sender, used for decryption of the content data.
        /// </summary>
        public required byte[] SenderPublicKey { get; init; }

        /// <summary>
        ///   Creates a <see cref="FileInfo"/> for the file based on the <paramref name="targetPath"/>
        ///   and the <see cref="PathName"/>.
        /// </summary>
        /// <param name="targetPath">
        ///   The target path where the file should be restored.
        /// </param>
        /// <returns>
        ///   The <see cref="FileInfo"/> for restoring the file to disk.
        /// </returns>
        public FileInfo GetFileInfoFromTargetPath(string targetPath)
        {
            // Both paths are made absolute so that ".." segments in PathName are resolved before
            // the containment check.
            var basePath = Path.GetFullPath(targetPath);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, PathName));
            // The trailing separator stops a sibling directory from passing the check; for example
            // "C:\data2\x" does not match the prefix "C:\data\".
            var basePrefix = Path.EndsInDirectorySeparator(basePath)
                ? basePath
                : basePath + Path.DirectorySeparatorChar;

            // The comparison ignores case, which matches case-insensitive file systems.
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException($"The path '{PathName}' is outside of the target path.");
            }

            var fileInfo = new FileInfo(fullPath);
            // Missing parent directories are created, so this call changes the file system as well
            // as building a path.
            if (!fileInfo.Directory!.Exists)
            {
                fileInfo.Directory.Create();
            }

            return fileInfo;
        }
    }
}
