/*
 * Wraps a backup's settings in a request so the scheduler can run it at a chosen time. When
 * executed, the handler passes that backup, as captured when it was scheduled, to the
 * synchronization control.
 */
using MediatR;


namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

public static class StartSynchronization
{
    public sealed class Request : IRequest
    {
        public Request(CustomBackupInfo backup)
        {
            Backup = backup;
        }

        public CustomBackupInfo Backup { get; }
    }
    
    public sealed class Handler(SynchronizationControl control) : IRequestHandler<Request>
    {
        private readonly SynchronizationControl _control = control;
        
        public async Task Handle(Request request, CancellationToken ct)
        {
            await _control.StartSynchronization(request.Backup, ct);
        }
    }
}
