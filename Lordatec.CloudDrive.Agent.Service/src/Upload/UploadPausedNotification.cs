/*
 * Carries the paused state that Pause and Resume publish.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class UploadPausedNotification : INotification
{
    public bool IsPaused { get; init; }
}
