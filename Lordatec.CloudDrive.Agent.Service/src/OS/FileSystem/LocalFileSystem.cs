/*
 * Implements the folder browser's view of the local disk. Fixed drives are the roots and are
 * streamed asynchronously through a channel. Items for paths are built by GetItemFor and
 * GetFolderItemFor. EnumerateChildItems is the shared child listing used by the directory and
 * drive items, and it filters out hidden and system entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;
using Lordatec.Framework;
using Lordatec.Framework.Common.Logging;

namespace Lordatec.CloudDrive.Agent.Service.OS.FileSystem
{
    public sealed class LocalFileSystem : IFileSystem
    {
        private ILogger? _logger;

        /// <summary>
        /// The logger is created on first use and then cached in _logger.
        /// </summary>
        private ILogger Log => _logger ??= LoggerFactory.Log4(typeof(LocalFileSystem));

        public async IAsyncEnumerable<FileSystemItem> EnumerateRootItemsAsync()
        {
            // A background task produces drive items into the channel while this iterator yields
            // them as they arrive.
            var channel = Channel.CreateUnbounded<FileSystemItem>();

            _ = Task.Run(StartEnumeration);

            async Task StartEnumeration()
            {
                try
                {
                    var drives = SystemDrives.GetAll();
                    foreach (var drive in drives)
                    {
                        if (ToDriveItem(drive) is { } driveItem)
                        {
                            await channel.Writer.WriteAsync(driveItem);
                        }
                    }
                }
                finally
                {
                    // Completing in finally ends ReadAllAsync even when drive enumeration throws.
                    // The consumer then sees a normal end of the sequence.
                    channel.Writer.Complete();
                }
            }

            await foreach (var fsItem in channel.Reader.ReadAllAsync())
            {
                yield return fsItem;
            }
        }

        /// <summary>
        /// Only fixed drives become items. An IOException while reading DriveType or the volume
        /// label is logged, and that drive is skipped.
        /// </summary>
        private DriveItem ToDriveItem(ISystemDrive drive)
        {
            try
            {
                return drive.DriveType == DriveType.Fixed ? new DriveItem(drive) : null;
            }
            catch (IOException ex)
            {
                Log.InfoFormat(ex, "Failed to access properties of fixed drive!");
                return null;
            }
        }

        /// <summary>
        /// Runs synchronously and wraps the result in a completed task. Directory.CreateDirectory
        /// returns the existing directory if one with that name is already there.
        /// </summary>
        public Task<FolderItem> CreateFolderAsync(FolderItem parentFolder, string folderName)
        {
            Check.ArgumentNotNullOrWhitespace(folderName);

            var directoryInfo = new DirectoryInfo(parentFolder.FullName);
            Check.Argument(directoryInfo.Exists, "Parent folder does not exist");

            var newDirectoryInfo = Directory.CreateDirectory(Path.Combine(parentFolder.FullName, folderName));
            return Task.FromResult<FolderItem>(new DirectoryItem(newDirectoryInfo));
        }

        public static FileSystemItem GetItemFor(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            // Directories are checked before files, and null is returned for blank or nonexistent
            // paths.
            if (Directory.Exists(path))
            {
                return GetFolderItemFor(new DirectoryInfo(path));
            }

            if (File.Exists(path))
            {
                return new FileItem(new FileInfo(path));
            }

            return null;
        }

        internal static FolderItem GetFolderItemFor(DirectoryInfo directoryInfo)
        {
            if (directoryInfo == null)
            {
                return null;
            }

            try
            {
                // A directory with no parent is a root, so it becomes a DriveItem built from its
                // full name. Any exception during construction, such as a volume label that cannot
                // be read, yields null.
                FolderItem result = directoryInfo.Parent == null
                                        ? new DriveItem(SystemDrives.Get(directoryInfo.FullName))
                                        : new DirectoryItem(directoryInfo);

                return result;
            }
            catch
            {
                return null;
            }
        }

        internal static IEnumerable<FileSystemItem> EnumerateChildItems(DirectoryInfo directoryInfo, FolderEnumerationOptions options)
        {
            try
            {
                var searchPattern = options.SearchPattern ?? "*";

                // Hidden and system entries are skipped, inaccessible ones are ignored, only the
                // immediate children are listed, and "." and ".." are excluded. A null search
                // pattern means "*".
                var enumerationOptions = new EnumerationOptions
                {
                    AttributesToSkip = FileAttributes.Hidden | FileAttributes.System,
                    IgnoreInaccessible = true,
                    MatchCasing = MatchCasing.PlatformDefault,
                    RecurseSubdirectories = false,
                    ReturnSpecialDirectories = false,
                };

                // An ItemTypes value outside the three handled cases throws
                // ArgumentOutOfRangeException, while an IOException here yields an empty list.
                return options.ItemTypes switch
                {
                    FileSystemItemTypes.FilesOnly => directoryInfo.EnumerateFiles(searchPattern, enumerationOptions)
                                                                  .Select(fi => new FileItem(fi)),
                    FileSystemItemTypes.FoldersOnly => directoryInfo.EnumerateDirectories(searchPattern, enumerationOptions)
                                                                    .Select(di => new DirectoryItem(di)),
                    FileSystemItemTypes.All         => directoryInfo.EnumerateFileSystemInfos(searchPattern, enumerationOptions).Select(CreateItem),
                    _                               => throw new ArgumentOutOfRangeException(),
                };
            }
            catch (IOException)
            {
                return Array.Empty<FileSystemItem>();
            }
        }

        /// <summary>
        /// Maps each entry from a mixed listing to the item class that matches its runtime type.
        /// </summary>
        private static FileSystemItem CreateItem(FileSystemInfo info)
        {
            return info switch
            {
                DirectoryInfo dirInfo  => new DirectoryItem(dirInfo),
                FileInfo fileInfo      => new FileItem(fileInfo),
                _                      => throw new ArgumentOutOfRangeException(nameof(info), "The file system entry is neither a file nor a directory!"),
            };
        }
    }
}
