/*
 * Wraps the .NET FileSystemWatcher behind the IFileSystemWatcher interface by forwarding path,
 * filter, flags and events directly to one inner watcher, so consumers can be given a different
 * implementation. Dispose releases that inner watcher.
 */
using System.IO;
using JetBrains.Annotations;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring;

[UsedImplicitly]
public sealed class StandardFileSystemWatcher : IFileSystemWatcher, IDisposable
{
  /// <summary>
  /// The path must name an existing directory or the FileSystemWatcher constructor throws, and no
  /// events are raised until EnableRaisingEvents is set.
  /// </summary>
  public StandardFileSystemWatcher(string path, string filter)
  {
    _watcher = new FileSystemWatcher(path, filter);
  }

  public string Path
  {
    get => _watcher.Path;
    set => _watcher.Path = value;
  }

  public string Filter
  {
    get => _watcher.Filter;
    set => _watcher.Filter = value;
  }

  /// <summary>
  /// Event accessors subscribe directly on the inner watcher, so handlers run on the threads that
  /// FileSystemWatcher raises its events on, not on the subscriber's thread.
  /// </summary>
  public event FileSystemEventHandler Created
  {
    add => _watcher.Created += value;
    remove => _watcher.Created -= value;
  }

  public event FileSystemEventHandler Changed
  {
    add => _watcher.Changed += value;
    remove => _watcher.Changed -= value;
  }

  public event FileSystemEventHandler Deleted
  {
    add => _watcher.Deleted += value;
    remove => _watcher.Deleted -= value;
  }

  public event RenamedEventHandler Renamed
  {
    add => _watcher.Renamed += value;
    remove => _watcher.Renamed -= value;
  }

  public event ErrorEventHandler Error
  {
    add => _watcher.Error += value;
    remove => _watcher.Error -= value;
  }

  public bool EnableRaisingEvents
  {
    get => _watcher.EnableRaisingEvents;
    set => _watcher.EnableRaisingEvents = value;
  }

  public bool IncludeSubdirectories
  {
    get => _watcher.IncludeSubdirectories;
    set => _watcher.IncludeSubdirectories = value;
  }

  public void Dispose()
  {
    _watcher.Dispose();
  }

  /// <summary>
  /// Static factory that takes the same arguments as the constructor.
  /// </summary>
  public static StandardFileSystemWatcher Create(string path, string filter)
  {
    return new StandardFileSystemWatcher(path, filter);
  }

  private readonly FileSystemWatcher _watcher;
}
