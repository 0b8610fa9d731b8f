/*
 * Presents a local file as a browsable item. Its parent folder is resolved from the file's
 * directory through LocalFileSystem.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

namespace Lordatec.CloudDrive.Agent.Service.OS.FileSystem
{
    public sealed class FileItem : FileSystemItem
    {
        private readonly FileInfo _fileInfo;

        public FileItem([NotNull] FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        public override string Name => _fileInfo.Name;

        public override string FullName => _fileInfo.FullName;

        public override string IconName => "file";

        public override FolderItem GetParentFolder()
        {
            // FileInfo.Directory may be null, and GetFolderItemFor then returns null.
            return LocalFileSystem.GetFolderItemFor(_fileInfo.Directory);
        }
    }
}
