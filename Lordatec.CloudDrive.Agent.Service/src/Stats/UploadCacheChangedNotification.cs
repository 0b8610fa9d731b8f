using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Stats;

/// <summary>
/// Indicate that upload cache has changed (new upload or errors or restored). This gives the consumer a chance to update
/// depending stats.
/// </summary>
public sealed class UploadCacheChangedNotification : INotification
{
    /// <summary>
    /// Change in file size (number of bytes, positive in case of a new upload or removed error).
    /// </summary>
    public long? BytesAdded { get; init; }

    /// <summary>
    /// Indicate that errors have been added or removed (e.g. by a settings update).
    /// </summary>
    public bool ErrorsChanged { get; init; }
}
