/*
 * Watches a single file and exposes it as at most one source file, which the subclass creates.
 * Watcher updates are reported through that source file once the file exists. Watcher errors are
 * reported together with this monitor, after which the watcher is switched back on.
 */
using System.Diagnostics.CodeAnalysis;
using Lordatec.CloudDrive.Agent.Common.OS;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.Framework.Common.FileAccess;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring;

public abstract class MonitoredFile : IMonitorFiles, IDisposable
{
  private readonly BufferedFileWatcher _watcher;

  private VistaSoftSourceFile? _sourceFile;

  protected MonitoredFile(string filePath, FileSystemWatcherFactory watcherFactory, TimerFactory timerFactory,
    Action<SourceFile> notifyUpdate, Action<MonitoredFile> notifyError, UploadLoopPause uploadPause)
  {
    _watcher = BufferedFileWatcher.ForFile(filePath, watcherFactory, timerFactory,
      (_, _) =>
      {
        // Updates are dropped while the file has never existed, because no source file can be
        // created for it yet.
        if (SourceFile != null)
        {
          notifyUpdate(SourceFile);
        }
      }, (watcher, _) =>
      {
        notifyError(this);
        // Monitoring is switched back on after the error is reported, so one error does not end
        // watching.
        watcher.IsEnabled = true;
      }, false, uploadPause);
  }

  public VistaSoftSourceFile? SourceFile
  {
    get
    {
      // The source file is created lazily the first time the file is seen to exist and is kept
      // from then on.
      if (_sourceFile == null && SystemFile.Exists(FullPath))
      {
        _sourceFile = CreateSourceFile();
      }

      return _sourceFile;
    }
  }

  public string FullPath => _watcher.FullPath;

  public virtual IEnumerable<VistaSoftSourceFile> EnumerateFiles(CancellationToken ct = default)
  {
    if (SourceFile != null)
    {
      yield return SourceFile;
    }
  }

  public virtual bool TryGetFile(string pathName, [NotNullWhen(true)] out VistaSoftSourceFile? file)
  {
    // A match requires exactly the path name of the single source file.
    if (pathName == SourceFile?.PathName)
    {
      file = SourceFile;
      return true;
    }

    file = null;

    return false;
  }

  public void EnableMonitoring(bool enable)
  {
    _watcher.IsEnabled = enable;
  }

  public void Dispose()
  {
    _watcher.Dispose();
  }

  protected abstract VistaSoftSourceFile CreateSourceFile();
}
