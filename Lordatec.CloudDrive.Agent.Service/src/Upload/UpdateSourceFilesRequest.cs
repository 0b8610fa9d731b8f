/*
 * Carries one batch of source files to merge into the backup records.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class UpdateSourceFilesRequest : IRequest
{
    public required IReadOnlyCollection<SourceFile> Updates { get; init; }
}
