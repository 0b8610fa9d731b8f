using MediatR;
using System;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   A request which is used to execute a <see cref="RestoreStage"/>.
    /// </summary>
    public abstract class ExecuteRestoreStageRequest
        : IRequest<ExecuteRestoreStageRequest>
    {

    }


    /// <summary>
    ///   A request which is used to execute a <see cref="RestoreStage"/>.
    /// </summary>
    public class ExecuteRestoreStageRequest<TStage>
        : ExecuteRestoreStageRequest
        where TStage : RestoreStage
    {
        /// <summary>
        ///   Gets the ID of the <see cref="RestoreStage"/> which
        ///   must be executed.
        /// </summary>
        public required Guid StageId { get; init; }
    }
}
