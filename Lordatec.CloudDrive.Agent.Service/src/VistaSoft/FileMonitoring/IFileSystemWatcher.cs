using System.IO;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring;

/// <summary>
/// The members of <see cref="FileSystemWatcher"/> that the file watching uses.
/// </summary>
public interface IFileSystemWatcher : IDisposable
{
    string Path { get; set; }

    string Filter { get; set; }

    event FileSystemEventHandler Created;

    event FileSystemEventHandler Changed;

    event FileSystemEventHandler Deleted;

    event RenamedEventHandler Renamed;

    event ErrorEventHandler Error;

    bool EnableRaisingEvents { get; set; }

    bool IncludeSubdirectories { get; set; }
}

/// <summary>
/// Creates the watcher of a directory for a file name filter.
/// </summary>
public delegate IFileSystemWatcher FileSystemWatcherFactory(string path, string filter);
