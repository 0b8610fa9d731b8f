/*
 * Keeps live upload progress and the list of grouped errors, and turns each upload event into an
 * UploadCacheChangedNotification for the caller to publish. Every method runs under one lock, so
 * events from different threads are applied one at a time. The content can be read only after
 * Initialize. A BeginBatchUpdate and EndBatchUpdate pair suspends this: during a batch, Clear and
 * Initialize leave the state unchanged, and ending the batch leaves the cache uninitialized until
 * Initialize runs again.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// Holds the in-memory representation of the current upload status (upload progress and errors).
/// </summary>
public sealed class CurrentUploadCache
{
  private readonly object _lock = new();
  private readonly CurrentUploadCacheContent _currentUploadContent = new();

  /// <summary>
  /// The cache starts uninitialized, so GetInitializedCache returns null until Initialize is
  /// called.
  /// </summary>
  private CacheState _state = CacheState.NotInitialized;

  /// <summary>
  /// Returns a copy of the current upload content, or null if the cache has not been initialized yet
  /// </summary>
  public CurrentUploadCacheContent? GetInitializedCache()
  {
    lock (_lock)
    {
      return _state == CacheState.Initialized ? _currentUploadContent.Copy() : null;
    }
  }

  public UploadCacheChangedNotification OnUploadStarted(string pathName, long fileSize)
  {
    lock (_lock)
    {
      _currentUploadContent.UploadState = _currentUploadContent.UploadState with
      {
        CurrentPathName = pathName,
        CurrentFileSize = fileSize
      };

      return new UploadCacheChangedNotification();
    }
  }

  public UploadCacheChangedNotification OnUploadCompleted(long fileSize, long uploadSize, UploadError? oldError)
  {
    lock (_lock)
    {
      // Example: with 3 files and 100 bytes remaining, completing a 150-byte file leaves 2 files
      // and 0 bytes, because the remaining size is clamped at zero. When the count reaches 0, the
      // whole transfer state is reset to its initial values.
      var remainingFileCount = _currentUploadContent.UploadState.RemainingFileCount - 1;
      var remainingDataSize = Math.Max(_currentUploadContent.UploadState.RemainingDataSize - fileSize, 0);
      // Bytes transferred grow by the file size, while the notification reports uploadSize
      // separately.
      var bytesTransferred = _currentUploadContent.UploadState.BytesTransferred + fileSize;

      _currentUploadContent.UploadState = remainingFileCount <= 0
        ? FileTransferState.CreateInitial()
        : _currentUploadContent.UploadState with
        {
          CurrentPathName = null,
          CurrentFileSize = 0,
          RemainingFileCount = remainingFileCount,
          RemainingDataSize = remainingDataSize,
          BytesTransferred = bytesTransferred
        };

      // A permanent old error is removed from the list now that the file has uploaded, and the
      // flag reflects whether that removal found an entry.
      var errorsChanged = oldError?.IsPermanent == true && _currentUploadContent.Errors.RemoveError(oldError);

      return new UploadCacheChangedNotification
      {
        ErrorsChanged = errorsChanged,
        BytesAdded = uploadSize
      };
    }
  }

  public UploadCacheChangedNotification OnUploadFailed(UploadError error, UploadError? oldError)
  {
    lock (_lock)
    {
      var errorsChanged = false;

      // The old permanent error is removed before the new one is added, so the file's earlier
      // error does not stay listed beside its new one.
      if (oldError?.IsPermanent == true)
      {
        errorsChanged = _currentUploadContent.Errors.RemoveError(oldError);
      }

      // A non-permanent error is not listed, so such a failure only clears the current-file
      // fields, plus any removal above.
      if (error.IsPermanent)
      {
        _currentUploadContent.Errors.AddError(error);

        errorsChanged = true;
      }

      // Unlike completion, a failure reduces neither the remaining file count nor the remaining
      // size.
      _currentUploadContent.UploadState = _currentUploadContent.UploadState with
      {
        CurrentPathName = null,
        CurrentFileSize = 0
      };

      return new UploadCacheChangedNotification
      {
        ErrorsChanged = errorsChanged
      };
    }
  }

  public UploadCacheChangedNotification OnUploadCancelled()
  {
    lock (_lock)
    {
      _currentUploadContent.UploadState = _currentUploadContent.UploadState with
      {
        CurrentPathName = null,
        CurrentFileSize = 0
      };

      return new UploadCacheChangedNotification
      {
        ErrorsChanged = false
      };
    }
  }

  /// <summary>
  /// Called when there were updates to the files, e.g. changed files.
  /// </summary>
  public UploadCacheChangedNotification OnFilesChanged(List<UploadError> newErrors, List<ErrorGrouping> removedErrors,
    int addedOrChangedFiles, long sizeChange, int returnedFileCount = 0)
  {
    lock (_lock)
    {
      // Example: 2 remaining, 3 added or changed and 1 returned gives 4. A result of 0 or less
      // resets the whole transfer state instead, and the total count grows only by the added
      // files.
      var remainingFileCount = _currentUploadContent.UploadState.RemainingFileCount + addedOrChangedFiles -
                               returnedFileCount;

      _currentUploadContent.UploadState = remainingFileCount <= 0
        ? FileTransferState.CreateInitial()
        : _currentUploadContent.UploadState with
        {
          RemainingFileCount = remainingFileCount,
          RemainingDataSize = Math.Max(_currentUploadContent.UploadState.RemainingDataSize + sizeChange, 0),
          TotalFileCount = _currentUploadContent.UploadState.TotalFileCount + addedOrChangedFiles
        };


      // New errors are added before removed groupings are taken out. RemoveErrors is the left
      // operand, so it always runs, and any non-empty newErrors reports a change even if nothing
      // was removed.
      _currentUploadContent.Errors.AddErrors(newErrors);
      var errorsChanged = _currentUploadContent.Errors.RemoveErrors(removedErrors) || newErrors.Any();

      return new UploadCacheChangedNotification { ErrorsChanged = errorsChanged };
    }
  }

  /// <summary>
  /// Called when errors were removed after integrity check, or similar.
  /// </summary>
  public UploadCacheChangedNotification OnErrorsRemoved(List<ErrorGrouping> removedErrors)
  {
    lock (_lock)
    {
      var removed = _currentUploadContent.Errors.RemoveErrors(removedErrors);

      return new UploadCacheChangedNotification()
      {
        ErrorsChanged = removed
      };
    }
  }

  /// <summary>
  /// Clears all data, e.g. following a changed base path
  /// </summary>
  public UploadCacheChangedNotification Clear()
  {
    lock (_lock)
    {
      // This is computed before Reset, so the notification reflects the errors that existed before
      // clearing.
      var errorsChanged = _currentUploadContent.Errors.Any();

      _currentUploadContent.Reset();
      // During a batch the state stays BatchUpdate, so the check in EndBatchUpdate still passes.
      if (_state != CacheState.BatchUpdate)
      {
        _state = CacheState.NotInitialized;
      }

      return new UploadCacheChangedNotification { ErrorsChanged = errorsChanged };
    }
  }

  public void BeginBatchUpdate()
  {
    lock (_lock)
    {
      // Batch updates cannot nest; a second begin fails this state check.
      Check.State(_state != CacheState.BatchUpdate, "Batch update is already running");

      _state = CacheState.BatchUpdate;
    }
  }

  public UploadCacheChangedNotification EndBatchUpdate()
  {
    lock (_lock)
    {
      Check.State(_state == CacheState.BatchUpdate, "No batch update is currently running");

      // Ending a batch leaves the cache uninitialized rather than restoring the earlier state, so
      // readers get null until Initialize runs again. The notification always reports that errors
      // changed.
      _state = CacheState.NotInitialized;

      return new UploadCacheChangedNotification { ErrorsChanged = true };
    }
  }

  public CurrentUploadCacheContent Initialize(List<ErrorGrouping> errors, int remainingFileCount, long remainingDataSize,
    int totalFileCount)
  {
    lock (_lock)
    {
      // Errors are replaced as a whole, while the transfer state keeps its current file and bytes
      // transferred and only takes the new counts.
      _currentUploadContent.Errors = errors;

      _currentUploadContent.UploadState = _currentUploadContent.UploadState with
      {
        RemainingFileCount = remainingFileCount,
        RemainingDataSize = remainingDataSize,
        TotalFileCount = totalFileCount
      };

      // Inside a batch, Initialize fills the content but does not make it readable.
      if (_state != CacheState.BatchUpdate)
      {
        _state = CacheState.Initialized;
      }

      return _currentUploadContent.Copy();
    }
  }

  /// <summary>
  /// Replaces all groupings of one error type with groupings built from the given errors and leaves
  /// other types untouched. Unlike the other updates, it returns no notification.
  /// </summary>
  public void UpdateErrors(string errorType, IEnumerable<UploadError> uploadErrors)
  {
    lock (_lock)
    {
      _currentUploadContent.Errors.RemoveAll(errorGrouping => errorGrouping.ErrorType == errorType);
      _currentUploadContent.Errors.AddErrors(uploadErrors);
    }
  }

  private enum CacheState
  {
    NotInitialized,
    Initialized,
    BatchUpdate
  }
}
