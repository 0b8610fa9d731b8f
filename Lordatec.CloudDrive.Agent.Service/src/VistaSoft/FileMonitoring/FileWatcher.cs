/*
 * Wraps one IFileSystemWatcher from an injected factory and turns its raw events into (full path,
 * Added/Changed/Removed) notifications. It works either for a single file or for a directory
 * filtered by masks. The platform watcher takes only one mask, so a ';' list is watched as "*" and
 * each event is filtered here with FilePathMatcher.FileMatchesFilter. After a platform error, the
 * underlying watcher is replaced by a new disabled one before the error callback runs. Instances
 * come from ForFile and ForDirectory, and the constructor checks that the directory exists.
 */
using Lordatec.CloudDrive.Agent.Service.Upload;
using System;
using System.IO;
using Lordatec.Framework.Common.Logging;
using Path = System.IO.Path;
using Lordatec.Framework;
using JetBrains.Annotations;
using Lordatec.Framework.Common.FileAccess;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring
{
    public sealed class FileWatcher : IDisposable
    {
        private readonly string _directoryPath;

        /// <summary>
        /// The filter as the caller gave it: a file name in single-file mode, otherwise one or more
        /// masks, used for per-event matching and for FullPath.
        /// </summary>
        private readonly string _directoryFilter;

        /// <summary>
        /// The single filter handed to the platform watcher.
        /// </summary>
        private readonly string _filter;

        /// <summary>
        /// True whenever the effective filter contains '*', which covers every multi-mask filter,
        /// since those are turned into "*".
        /// </summary>
        private readonly bool _isDirectoryWatcher;

        private readonly Action<string, SourceFileUpdateType> _onUpdate;

        private readonly FileSystemWatcherFactory _factory;

        private readonly Action<FileWatcher, Exception> _onError;

        private readonly bool _includeSubdirectories;

        /// <summary>
        /// Not readonly because OnError can swap in a replacement.
        /// </summary>
        private IFileSystemWatcher _watcher;

        private ILogger _logger;

        /// <summary>
        /// Created on first use only.
        /// </summary>
        private ILogger Log => _logger ??= LoggerFactory.Log4(GetType());

        private FileWatcher([NotNull] string                                             directoryPath,
                            [NotNull] string                                             directoryFilter,
                            bool                                                         includeSubdirectories,
                            [NotNull] FileSystemWatcherFactory factory,
                            [NotNull] Action<string, SourceFileUpdateType> onUpdate,
                            [NotNull] Action<FileWatcher, Exception>       onError,
                            bool                                           enabled = false)
        {
            _directoryPath         = Path.GetFullPath(directoryPath);
            _directoryFilter       = directoryFilter;
            // Example: "*.dcm;*.jpg" becomes "*" for the platform watcher, while "*.dbu" is passed
            // unchanged.
            _filter                = directoryFilter.Contains(FilePathMatcher.DirectoryFilterSeparator) ? "*" : directoryFilter;
            _isDirectoryWatcher    = _filter.Contains("*");
            _includeSubdirectories = includeSubdirectories;
            _onUpdate              = onUpdate;
            _factory               = factory;
            _onError               = onError;

            // The directory must exist before the platform watcher is created from it.
            Check.State(Directory.Exists(_directoryPath), $"Observed directory '{_directoryPath}' was not found!");

            _watcher = CreateFileSystemWatcher(enabled);
        }

        /// <summary>
        /// In single-file mode this is the watched file's full path, which IsMonitoredFile compares
        /// event paths against.
        /// </summary>
        public string FullPath => _isDirectoryWatcher ? _directoryPath : Path.Combine(_directoryPath, _directoryFilter);

        public bool IsEnabled
        {
            get { return _watcher.EnableRaisingEvents; }
            set { _watcher.EnableRaisingEvents = value; }
        }

        /// <summary>
        /// Used both at construction and when OnError builds a replacement, so every watcher gets
        /// the same handlers and settings.
        /// </summary>
        private IFileSystemWatcher CreateFileSystemWatcher(bool enabled)
        {
            var watcher = _factory(_directoryPath, _filter);

            watcher.IncludeSubdirectories = _includeSubdirectories;
            watcher.EnableRaisingEvents   = enabled;

            watcher.Created += OnCreated;
            watcher.Changed += OnChanged;
            watcher.Deleted += OnDeleted;
            watcher.Renamed += OnRenamed;
            watcher.Error   += OnError;

            return watcher;
        }

        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            // Off Windows a new subdirectory is watched only once its creation is seen, so files
            // written into it before that raise no event of their own: they are reported here.
            if (!OperatingSystem.IsWindows() && _includeSubdirectories && Directory.Exists(e.FullPath))
                try
                {
                    // Each file found is fed back through OnCreated as a Created event, so it
                    // passes the same existence and mask checks. Only files are enumerated, so the
                    // recursive call does not enumerate again.
                    foreach (var file in Directory.EnumerateFiles(e.FullPath, "*", new EnumerationOptions { RecurseSubdirectories = true }))
                        OnCreated(sender, new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(file)!, Path.GetFileName(file)));
                }
                catch (DirectoryNotFoundException)
                {
                    // Removed again meanwhile: its files' removal is reported as usual.
                }
            if (IsMonitoredFile(e.FullPath, true)) _onUpdate(e.FullPath, SourceFileUpdateType.Added);
        }

        private void OnChanged(object sender, FileSystemEventArgs e) { if (IsMonitoredFile(e.FullPath, true)) _onUpdate(e.FullPath, SourceFileUpdateType.Changed); }

        /// <summary>
        /// Existence is not required here because a deleted file is already gone.
        /// </summary>
        private void OnDeleted(object sender, FileSystemEventArgs e) { if (IsMonitoredFile(e.FullPath, false)) _onUpdate(e.FullPath, SourceFileUpdateType.Removed); }

        /// <summary>
        /// A rename is reported as Removed for the old name and Added for the new one, and each
        /// side is checked separately. Renaming a file into or out of the mask set therefore yields
        /// only one of the two notifications.
        /// </summary>
        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            if (e.OldName != null &&
                IsMonitoredFile(Path.Combine(_directoryPath, e.OldName), fileMustExist: false))
                _onUpdate(e.OldFullPath, SourceFileUpdateType.Removed);

            if (e.Name != null &&
                IsMonitoredFile(Path.Combine(_directoryPath, e.Name), fileMustExist: true))
                _onUpdate(e.FullPath, SourceFileUpdateType.Added);
        }

        /// <summary>
        /// In single-file mode only the path is compared, with no existence check. In directory
        /// mode the file must exist when required and must match the original, possibly multi-mask,
        /// filter. Example: with "*.dcm;*.jpg", a Changed event for a.txt is dropped.
        /// </summary>
        private bool IsMonitoredFile(string filePath, bool fileMustExist = true)
        {
            if (!_isDirectoryWatcher)
                return filePath.IsSamePath(FullPath);

            return (!fileMustExist || SystemFile.Exists(filePath)) &&
                   (!_isDirectoryWatcher || FilePathMatcher.FileMatchesFilter(filePath, _directoryFilter));
        }

        /// <summary>
        /// The replacement is created disabled, so events stop until IsEnabled is set again. The
        /// old watcher is disposed only once the replacement exists, and if creating it fails the
        /// old one is kept. The error callback runs in both cases.
        /// </summary>
        private void OnError(object sender, ErrorEventArgs args)
        {
            var exception = args.GetException();

            Log.Warn($"{this}: File monitoring failure has occured, disposing internal watcher...", exception);

            try
            {
                var replacement = CreateFileSystemWatcher(enabled: false);

                _watcher.Dispose();

                _watcher = replacement;
            }
            catch (Exception e)
            {
                Log.Warn($"{this}: Internal watcher could not be recreated, keeping the previous one...", e);
            }

            _onError(this, exception);
        }

        /// <summary>
        /// Raising is turned off and all handlers detached before disposal, so no callbacks arrive
        /// during or after it.
        /// </summary>
        public void Dispose()
        {
            _watcher.EnableRaisingEvents =  false;
            _watcher.Created             -= OnCreated;
            _watcher.Changed             -= OnChanged;
            _watcher.Deleted             -= OnDeleted;
            _watcher.Renamed             -= OnRenamed;
            _watcher.Error               -= OnError;

            _watcher.Dispose();
        }

        public override string ToString() => $"{GetType().Name}({FullPath})";

        #region Creatons

        /// <summary>
        /// The file name becomes the filter, so the result is in single-file mode unless the name
        /// contains '*'. A path for which GetDirectoryName returns null, such as a root path, is
        /// rejected.
        /// </summary>
        public static FileWatcher ForFile([NotNull] string                                             filePath,
                                          [NotNull] FileSystemWatcherFactory factory,
                                          [NotNull] Action<string, SourceFileUpdateType> onUpdate,
                                          [NotNull] Action<FileWatcher, Exception>       onError,
                                          bool                                           enabled = false)
        {
            var directoryPath = Path.GetDirectoryName(filePath) ?? throw new ArgumentException("File path has no directory");
            var fileName      = Path.GetFileName(filePath);

            return new FileWatcher(directoryPath, fileName, false, factory, onUpdate, onError, enabled);
        }

        /// <summary>
        /// Requiring '*' or ';' guarantees directory mode, because a ';' list turns into "*" and a
        /// '*' mask keeps its star.
        /// </summary>
        public static FileWatcher ForDirectory([NotNull] string                                             directoryPath,
                                               [NotNull] string                                             directoryFilter,
                                               bool                                                         includeSubdirectories,
                                               [NotNull] FileSystemWatcherFactory factory,
                                               [NotNull] Action<string, SourceFileUpdateType> onUpdate,
                                               [NotNull] Action<FileWatcher, Exception>       onError,
                                               bool                                           enabled = false)
        {
            Check.Argument(directoryFilter.Contains("*") || directoryFilter.Contains(FilePathMatcher.DirectoryFilterSeparator),
                           "Directory filter must contain a multiple file mask!");

            return new FileWatcher(directoryPath, directoryFilter, includeSubdirectories, factory, onUpdate, onError, enabled);
        }

        #endregion Creatons
    }
}
