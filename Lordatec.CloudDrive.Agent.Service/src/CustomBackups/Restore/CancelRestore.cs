/*
 * MediatR command and handler that cancel a running restore, identified by its backup Uid, by
 * forwarding the Uid to the shared RestoreControl.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public static class CancelRestore
{
    public sealed class Request : IRequest
    {
        /// <summary>
        /// Not marked required, so this is Guid.Empty unless the caller sets it.
        /// </summary>
        public Guid BackupUid { get; init; }
    }

    public sealed class Handler : IRequestHandler<Request>
    {
        private readonly RestoreControl _control;

        public Handler(RestoreControl control)
        {
            _control = control;
        }

        public async Task Handle(Request request, CancellationToken ct)
        {
            await _control.Cancel(request.BackupUid);
        }
    }
}
