/*
 * MediatR command and handler that complete a restore by passing its backup Uid and the caller's
 * cancellation token to the shared RestoreControl.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public static class CompleteRestore
{
    public sealed class Request : IRequest
    {
        /// <summary>
        /// Required, so callers must set it when creating the request.
        /// </summary>
        public required Guid BackupUid { get; init; }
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
            await _control.Complete(request.BackupUid, ct);
        }
    }
}
