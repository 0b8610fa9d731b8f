namespace Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

/// <summary>
/// A file or folder in the file browser; two items are equal when they have the same full name.
/// </summary>
public abstract class FileSystemItem
{
    public abstract string Name { get; }

    public abstract string FullName { get; }

    public abstract string IconName { get; }

    /// <summary>
    /// Null for a root.
    /// </summary>
    public abstract FolderItem? GetParentFolder();

    public static bool AreEqual(FileSystemItem? x, FileSystemItem? y) => Equals(x, y);

    public override bool Equals(object? obj)
        => obj is FileSystemItem other && other.GetType() == GetType() && other.FullName == FullName;

    public override int GetHashCode() => FullName.GetHashCode();

    public override string ToString() => FullName;
}

/// <summary>
/// A folder (or drive) whose children can be listed.
/// </summary>
public abstract class FolderItem : FileSystemItem
{
    public abstract IEnumerable<FileSystemItem> EnumerateChildItems(FolderEnumerationOptions options);

    /// <summary>
    /// The folders from the root down to this folder, this one included.
    /// </summary>
    public IList<FolderItem> GetPath()
    {
        var path = new List<FolderItem>();
        for (FolderItem? folder = this; folder != null; folder = folder.GetParentFolder())
        {
            path.Insert(0, folder);
        }

        return path;
    }
}

public enum FileSystemItemTypes
{
    All,
    FilesOnly,
    FoldersOnly,
}

public sealed class FolderEnumerationOptions
{
    public FileSystemItemTypes ItemTypes { get; init; }

    /// <summary>
    /// Null lists everything.
    /// </summary>
    public string? SearchPattern { get; init; }
}
