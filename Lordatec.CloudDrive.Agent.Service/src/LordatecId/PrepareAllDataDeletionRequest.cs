/*
 * Request for a deletion confirmation URL; a deletion_uid query parameter is appended to
 * RedirectUri.
 */
namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public sealed class PrepareAllDataDeletionRequest : IRequest<PrepareAllDataDeletionResponse>
    {
        public required string RedirectUri { get; init; }
    }
}
