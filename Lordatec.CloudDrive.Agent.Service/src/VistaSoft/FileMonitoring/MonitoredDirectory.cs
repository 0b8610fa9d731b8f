/*
 * Watches a directory tree for file changes and exposes its matching files as source files. A
 * buffered watcher reports changed paths, which are filtered through the path matcher and turned
 * into source files before going to the update callback. Watcher errors are forwarded together
 * with this directory. Each path name is the directory ID joined with the path relative to the
 * watched directory. Files are wrapped for encryption whenever an encryption settings delegate was
 * supplied.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Lordatec.CloudDrive.Agent.Common.OS;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.Encryption;
using Lordatec.Framework;
using JetBrains.Annotations;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring;

public class MonitoredDirectory : IMonitorFiles, IDisposable
{
  /// <summary>
  /// Both the path and the directory ID must be non-empty, and the directory ID prefixes every path
  /// name this instance produces.
  /// </summary>
  public MonitoredDirectory(string fullPath, string directoryId, FilePathMatcher filePathMatcher,
    FileSystemWatcherFactory watcherFactory, TimerFactory timerFactory,
    Action<IReadOnlyCollection<SourceFile>> notifyUpdates, Action<MonitoredDirectory> onWatcherError,
    Func<(ProtectionProvider Provider, bool UseEncryption)> getEncryptionSettings, UploadLoopPause uploadPause)
  {
    Check.ArgumentNotNullOrEmpty(fullPath, "fullPath");
    Check.ArgumentNotNullOrEmpty(directoryId, "directoryId");

    DirectoryId = directoryId;

    _filePathMatcher = filePathMatcher;
    _notifyUpdates = notifyUpdates;
    _getEncryptionSettings = getEncryptionSettings;

    // The error callback ignores the watcher's arguments and reports this directory, so the owner
    // can tell which monitor failed.
    _watcher = BufferedFileWatcher.ForDirectory(fullPath, filePathMatcher.DirectoryFilter,
      filePathMatcher.IncludeSubdirectories, watcherFactory, timerFactory, OnFileWatcherUpdates,
      (_, _) => onWatcherError(this), false, uploadPause
    );
  }

  public string FullPath => _watcher.FullPath;

  public string DirectoryId { get; }

  public IEnumerable<VistaSoftSourceFile> EnumerateFiles(CancellationToken ct)
  {
    return EnumerateFilesIntern(new DirectoryInfo(FullPath), ct);
  }

  public virtual bool TryGetFile(string pathName, [NotNullWhen(true)] out VistaSoftSourceFile? file)
  {
    // TryGetFilePath decides whether the path name belongs to this directory and yields the full
    // file path; a source file is created only in that case.
    file = VistaSoftSourceFile.TryGetFilePath(pathName, FullPath, DirectoryId, out var filePath)
      ? CreateSourceFile(filePath)
      : null;

    return file != null;
  }

  public void EnableMonitoring(bool enable)
  {
    _watcher.IsEnabled = enable;
  }

  protected virtual VistaSoftSourceFile CreateSourceFile(string filePath)
  {
    // Example: with FullPath base, filePath base/sub/a.txt and DirectoryId d1, the relative path
    // is sub/a.txt and the path name is d1/sub/a.txt, using the platform separator.
    var relativeFilePath = Path.GetRelativePath(FullPath, filePath);
    var pathName = Path.Combine(DirectoryId, relativeFilePath);

#pragma warning disable CA1508 // Evaluates to true in unit tests
    // The choice depends only on whether a settings delegate exists, and the delegate itself is
    // handed to the encrypted file.
    if (_getEncryptionSettings != null)
#pragma warning restore CA1508
    {
      return new VistaSoftSourceFile.Encrypted(pathName, filePath, _getEncryptionSettings);
    }

    return new VistaSoftSourceFile.Normal(pathName, filePath);
  }

  private IEnumerable<VistaSoftSourceFile> EnumerateFilesIntern(DirectoryInfo directory, CancellationToken ct)
  {
    // Cancellation and existence are checked once per directory as it is reached. A missing
    // directory, or one reached after cancellation, contributes nothing, but a cancellation
    // partway through a directory does not stop that directory's own file listing.
    if (ct.IsCancellationRequested || !directory.Exists)
    {
      return [];
    }

    // Enumeration is lazy and recursive, and every subdirectory's files are yielded before the
    // files directly in this directory; the matcher filters files only, not directories.
    var subDirFiles = directory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly)
      .SelectMany(dir => EnumerateFilesIntern(dir, ct));

    var files = directory.EnumerateFiles("*", SearchOption.TopDirectoryOnly)
      .Where(fi => _filePathMatcher.FileMatches(FullPath, fi.FullName))
      .Select(fi => CreateSourceFile(fi.FullName));

    return subDirFiles.Concat(files);
  }

  private void OnFileWatcherUpdates(IReadOnlyCollection<(string FilePath, SourceFileUpdateType Type)> updates)
  {
    // The list is materialized so the callback gets a fixed collection. Update types are dropped,
    // so a deletion also arrives as a source file.
    _notifyUpdates(updates.Where(u => _filePathMatcher.FileMatches(FullPath, u.FilePath))
      .Select(u => CreateSourceFile(u.FilePath)).ToList());
  }

  public void Dispose()
  {
    _watcher.Dispose();
  }

  private readonly FilePathMatcher _filePathMatcher;
  private readonly Action<IReadOnlyCollection<SourceFile>> _notifyUpdates;
  private readonly BufferedFileWatcher _watcher;
  private readonly Func<(ProtectionProvider Provider, bool UseEncryption)>? _getEncryptionSettings;
}
