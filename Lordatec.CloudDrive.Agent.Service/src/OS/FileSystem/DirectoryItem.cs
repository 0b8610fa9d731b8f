/*
 * Presents a local directory as a browsable folder. Parent lookup and child enumeration go through
 * LocalFileSystem, so a directory whose parent is a drive root gets a DriveItem as its parent.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

namespace Lordatec.CloudDrive.Agent.Service.OS.FileSystem
{
    public sealed class DirectoryItem : FolderItem
    {
        private readonly DirectoryInfo _directoryInfo;

        public DirectoryItem([NotNull] DirectoryInfo directoryInfo)
        {
            _directoryInfo = directoryInfo;
        }

        public override string FullName => _directoryInfo.FullName;

        public override string Name => _directoryInfo.Name;

        public override string IconName => "directory";

        public override FolderItem GetParentFolder()
        {
            // DirectoryInfo.Parent is null for a root, and GetFolderItemFor then returns null.
            return LocalFileSystem.GetFolderItemFor(_directoryInfo.Parent);
        }

        public override IEnumerable<FileSystemItem> EnumerateChildItems(FolderEnumerationOptions options)
        {
            return LocalFileSystem.EnumerateChildItems(_directoryInfo, options);
        }
    }
}
