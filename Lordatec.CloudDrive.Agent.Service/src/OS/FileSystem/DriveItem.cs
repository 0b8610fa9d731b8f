/*
 * Presents a drive as a top-level folder whose display name combines the volume label and the
 * drive name, for example "System (C:\)".
 */
using System.Collections.Generic;
using System.IO;
using Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

namespace Lordatec.CloudDrive.Agent.Service.OS.FileSystem;

public sealed class DriveItem : FolderItem
{
    private readonly ISystemDrive _drive;

    public DriveItem(ISystemDrive drive)
    {
        // The volume label is read once here. Reading it can throw IOException for a drive that is
        // not ready, which LocalFileSystem.ToDriveItem catches.
        _drive = drive;

        FullName = _drive.Name;
        Name = $"{_drive.VolumeLabel} ({_drive.Name})";
    }

    public override string FullName { get; }

    public override string Name { get; }

    public override string IconName => "hard-drive";

    public override FolderItem GetParentFolder()
    {
        // Drives are the top of the hierarchy, so there is no parent.
        return null;
    }

    public override IEnumerable<FileSystemItem> EnumerateChildItems(FolderEnumerationOptions options)
    {
        return LocalFileSystem.EnumerateChildItems(new DirectoryInfo(_drive.Name), options);
    }
}
