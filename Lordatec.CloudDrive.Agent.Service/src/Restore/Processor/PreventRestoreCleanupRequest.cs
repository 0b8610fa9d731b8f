using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   A <see cref="IRequest"/> which makes sure that the restored files won't be
    ///   deleted by accident after the <see cref="RestoreByVistaSoftStage"/>.
    /// </summary>
    public class PreventRestoreCleanupRequest
        : IRequest
    {

    }
}
