/*
 * Wraps a FileWatcher so its per-file events go into a lock-guarded buffer, which a timer drains
 * once per second while enabled. On each tick, unless the watcher is disabled or the upload loop
 * is paused, the pending events are taken, collapsed to at most one per path, and handed to the
 * caller's callback only if any remain. ForFile adapts the batch callback to a per-file one.
 * Setting IsEnabled reprograms both the timer and the underlying watcher, and Dispose stops the
 * timer before the watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Agent.Common.OS;
using Lordatec.Framework;
using JetBrains.Annotations;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft.FileMonitoring
{
    /// <summary>
    /// Buffers the updates from <see cref="FileWatcher"/> for a specified time interval
    /// to avoid, for example, that every single character change the user typed notifies the service.
    /// </summary>
    public sealed class BufferedFileWatcher : IDisposable
    {
        /// <summary>
        /// Watches a directory through FileWatcher.ForDirectory, which rejects a filter containing
        /// neither '*' nor ';'. onUpdates receives each combined batch.
        /// </summary>
        public static BufferedFileWatcher ForDirectory([NotNull] string                                                                   directoryPath,
                                                       [NotNull] string                                                                   directoryFilter,
                                                       bool                                                                               includeSubdirectories,
                                                       [NotNull] FileSystemWatcherFactory                                                 watcherFactory,
                                                       [NotNull] TimerFactory                                                             timerFactory,
                                                       [NotNull] Action<IReadOnlyCollection<(string FilePath, SourceFileUpdateType Type)>> onUpdates,
                                                       [NotNull] Action<FileWatcher, Exception>                                           onError,
                                                       bool                                                                               enabled,
                                                       [NotNull] UploadLoopPause                                                          uploadPause)
        {
            return new BufferedFileWatcher(directoryPath, directoryFilter, includeSubdirectories, watcherFactory, timerFactory, onUpdates, onError, enabled, uploadPause);
        }

        public static BufferedFileWatcher ForFile([NotNull] string                               filePath,
                                                  [NotNull] FileSystemWatcherFactory             watcherFactory,
                                                  [NotNull] TimerFactory                         timerFactory,
                                                  [NotNull] Action<string, SourceFileUpdateType> onUpdate,
                                                  [NotNull] Action<FileWatcher, Exception>       onError,
                                                  bool                                           enabled,
                                                  [NotNull] UploadLoopPause                      uploadPause)
        {
            // A null filter tells the constructor to use single-file mode. The lambda unpacks each
            // batch into one onUpdate call per entry, in batch order.
            return new BufferedFileWatcher(filePath,
                                           null,
                                           false,
                                           watcherFactory,
                                           timerFactory,
                                           toNotify =>
                                           {
                                               foreach (var (filePath, updateType) in toNotify)
                                                   onUpdate(filePath, updateType);
                                           },
                                           onError,
                                           enabled,
                                           uploadPause);
        }

        /// <summary>
        /// Flush period in milliseconds. All events for a path that arrive within one period are
        /// combined before delivery.
        /// </summary>
        private const int DefaultUpdateInterval = 1000;

        private readonly UploadLoopPause _uploadPause;
        private readonly FileWatcher _watcher;
        /// <summary>
        /// Written by the watcher's event handlers through OnUpdate and read by the timer callback,
        /// possibly on different threads, so all access goes through the buffer's own lock.
        /// </summary>
        private readonly UpdateBuffer _buffer = new UpdateBuffer();
        private readonly ISystemTimer _timer;
        private readonly TimeSpan _interval;

        /// <summary>
        /// Collects raw updates in arrival order until the timer releases them as one combined
        /// batch.
        /// </summary>
        private sealed class UpdateBuffer
        {
            private readonly object _sync = new object();

            /// <summary>
            /// Replaced by a fresh list, under the lock, each time a non-empty batch is released.
            /// </summary>
            private List<(string FilePath, SourceFileUpdateType Type)> _updates = new List<(string FilePath, SourceFileUpdateType Type)>();

            public void Add(string filePath, SourceFileUpdateType updateType)
            {
                lock (_sync)
                    _updates.Add((filePath, updateType));
            }

            /// <summary>
            /// Takes and resets the pending list in a single locked step, so an event that arrives
            /// during a release lands in the next batch. It returns an empty array when nothing is
            /// pending, and Combine runs while the lock is held.
            /// </summary>
            public IReadOnlyCollection<(string FilePath, SourceFileUpdateType Type)> ReleaseAll()
            {
                lock (_sync)
                {
                    if (_updates.Count == 0)
                        return Array.Empty<(string FilePath, SourceFileUpdateType Type)>();

                    var toNotify = _updates.ToArray();

                    _updates = new List<(string FilePath, SourceFileUpdateType Type)>();

                    return Combine(toNotify);
                }
            }

            /// <summary>
            /// Groups entries by path string using the default string equality, which is
            /// case-sensitive, and keeps the groups in order of first appearance. A path with a
            /// single event passes through unchanged. For several events, only the first and last
            /// decide the outcome, and the events in between are ignored.
            /// </summary>
            private static IReadOnlyCollection<(string FilePath, SourceFileUpdateType Type)> Combine(IList<(string FilePath, SourceFileUpdateType Type)> updates)
            {
                var combined = new List<(string FilePath, SourceFileUpdateType Type)>();

                var groupedByPath = updates.GroupBy(u => u.FilePath);

                foreach (var updatesPerPath in groupedByPath)
                    if (updatesPerPath.Count() == 1)
                    {
                        combined.Add(updatesPerPath.First());
                    }
                    else
                    {
                        var firstEntry = updatesPerPath.First();
                        var lastEntry  = updatesPerPath.Last();
                        // Example: Added, Changed, Removed for one path gives first Added and last
                        // Removed, so the result is null and the path is dropped from the batch.
                        var update     = GetFinalUpdateType(firstEntry.Type, lastEntry.Type);

                        if (update.HasValue)
                            combined.Add((firstEntry.FilePath, update.Value));
                    }

                return combined;
            }

            /// <summary>
            /// Added followed by Removed means the file appeared and vanished within one period, so
            /// nothing is reported; otherwise it stays Added. A file that existed at the start and
            /// ends Removed is reported Removed. A file that existed before and still exists is
            /// reported Changed. An unrecognised first type drops the path.
            /// </summary>
            private static SourceFileUpdateType? GetFinalUpdateType(SourceFileUpdateType first, SourceFileUpdateType last)
            {
                return first switch
                       {
                           SourceFileUpdateType.Added   => last == SourceFileUpdateType.Removed ? null : SourceFileUpdateType.Added,
                           SourceFileUpdateType.Changed => last == SourceFileUpdateType.Removed ? SourceFileUpdateType.Removed : SourceFileUpdateType.Changed,
                           SourceFileUpdateType.Removed => last == SourceFileUpdateType.Removed ? SourceFileUpdateType.Removed : SourceFileUpdateType.Changed,
                           _                            => null
                       };
            }
        }

        /// <summary>
        /// OnUpdate is passed as the watcher's callback, so every raw event goes into the buffer
        /// rather than straight to the caller.
        /// </summary>
        private BufferedFileWatcher(string                                                                  path,
                                    string                                         directoryFilter,
                                    bool                                           includeSubdirectories,
                                    FileSystemWatcherFactory                       watcherFactory,
                                    TimerFactory                                   timerFactory,
                                    Action<IReadOnlyCollection<(string FilePath, SourceFileUpdateType Type)>> onUpdates,
                                    Action<FileWatcher, Exception>                 onError,
                                    bool                                           enabled,
                                    UploadLoopPause                                uploadPause)
        {
            _uploadPause = uploadPause;
            _watcher = (directoryFilter != null)
                           ? FileWatcher.ForDirectory(path, directoryFilter, includeSubdirectories, watcherFactory, OnUpdate, onError, enabled)
                           : FileWatcher.ForFile(path, watcherFactory, OnUpdate, onError, enabled);
            _interval = TimeSpan.FromMilliseconds(DefaultUpdateInterval);

            // When created disabled, the timer gets an infinite due time and period, so it never
            // fires until IsEnabled is set to true.
            var time = enabled ? _interval : Timeout.InfiniteTimeSpan;
            // The timer's state argument is ignored, and every tick calls NotifyUpdates with the
            // caller's batch callback.
            _timer = timerFactory(this, _ => NotifyUpdates(onUpdates), time, time);
        }

        public string FullPath => _watcher.FullPath;

        public bool IsEnabled
        {
            get { return _watcher.IsEnabled; }

            // Enabling restarts the timer with a one-second due time, so the first flush comes one
            // interval later. Disabling stops the ticks, but events already buffered are kept and
            // delivered after re-enabling.
            set
            {
                var interval = value ? _interval : Timeout.InfiniteTimeSpan;
                _timer.Change(interval, interval);
                _watcher.IsEnabled = value;
            }
        }

        private void OnUpdate(string filePath, SourceFileUpdateType updateType) { _buffer.Add(filePath, updateType); }

        private void NotifyUpdates(Action<IReadOnlyCollection<(string FilePath, SourceFileUpdateType Type)>> notifyAction)
        {
            // While disabled or paused, the buffer is not drained, so events keep accumulating and
            // are delivered as one combined batch on the first tick after resuming.
            if (!IsEnabled || _uploadPause.IsPaused)
                return;

            var toNotify = _buffer.ReleaseAll();

            if (toNotify.Count > 0)
                notifyAction(toNotify);
        }

        /// <summary>
        /// Stops the timer before disposing the watcher. Updates still in the buffer are not
        /// delivered.
        /// </summary>
        public void Dispose()
        {
            _timer.Dispose();
            _watcher.Dispose();
        }
    }
}
