namespace Lordatec.CloudDrive.Agent.Service.Stats;

public sealed class UploadSizeCache
{
    // Quota is 85% - no minus of failed uploads here since error files are 100% not sent!
    private const double LowStorageThreshold = 0.85;

    private readonly object _lock = new();
    private (long AvailableBytes, long UsedBytes)? _value;

    public bool HasLowStorage
    {
        get
        {
            lock (_lock)
            {
                // Low storage means strictly more than 85% used. Example: 100 GB available is low
                // at 86 GB, but not at exactly 85 GB.
                return _value.HasValue && (_value.Value.UsedBytes > _value.Value.AvailableBytes * LowStorageThreshold);
            }
        }
    }

    /// <summary>
    /// Update the upload size and indicate that low storage threshold hat been crossed (if there is value at all).
    /// </summary>
    /// <param name="change">Change of the used bytes</param>
    /// <returns><c>null</c> if the upload size is not known</returns>
    public bool? OnUploadChanged(long change)
    {
        lock (_lock)
        {
            // Silently ignore changes till stats have been downloaded at least once
            if (!_value.HasValue)
                return null;

            var previous = _value.Value;
            // Only the used bytes move. Available bytes stay as last reported until SetStats is
            // called.
            _value = (previous.AvailableBytes, previous.UsedBytes + change);
            return HasLowStorageChanged(
                previous.AvailableBytes, previous.UsedBytes,
                previous.AvailableBytes, previous.UsedBytes + change);
        }
    }

    private static bool HasLowStorageChanged(
        long available, long used, long previousAvailable, long previousUsed) =>
        (used > available * LowStorageThreshold && previousUsed <= previousAvailable * LowStorageThreshold) ||
        (used <= available * LowStorageThreshold && previousUsed > previousAvailable * LowStorageThreshold);

    /// <summary>
    /// Set stats and indicate whether low storage changed
    /// </summary>
    /// <returns><c>true</c> if low storage state has changed vs. the previously known state</returns>
    public bool SetStats(long availableBytes, long usedBytes)
    {
        lock (_lock)
        {
            var previousValue = _value;
            _value = (availableBytes, usedBytes);
            return
                previousValue == null ||
                HasLowStorageChanged(availableBytes, usedBytes,
                    previousValue.Value.AvailableBytes, previousValue.Value.UsedBytes);
        }
    }
}
