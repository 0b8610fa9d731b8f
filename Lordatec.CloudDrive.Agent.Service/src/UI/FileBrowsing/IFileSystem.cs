namespace Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

/// <summary>
/// The file system the file browser shows.
/// </summary>
public interface IFileSystem
{
    IAsyncEnumerable<FileSystemItem> EnumerateRootItemsAsync();

    Task<FolderItem> CreateFolderAsync(FolderItem parentFolder, string folderName);
}
