using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Stats;

/// <summary>
/// Notification that indicates the upload size has reached the quota limit and further uploads should be disabled.
/// The message handler decides whether an event must be pushed to the tray which then shows a notification to the user.
/// </summary>
public sealed class QuotaReachedNotification : INotification
{
    /// <summary>
    /// Both values are in bytes: the quota limit and the current usage reported with it.
    /// </summary>
    public QuotaReachedNotification(long quotaSizeBytes, long bytesUsed)
    {
        QuotaSizeBytes = quotaSizeBytes;
        BytesUsed = bytesUsed;
    }

    public long QuotaSizeBytes { get; }
    public long BytesUsed { get; }
}
