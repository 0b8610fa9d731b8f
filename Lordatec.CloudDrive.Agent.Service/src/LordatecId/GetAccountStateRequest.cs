/*
 * Query for the account state; IndexUri serves as the post-logout redirect when the handler fails.
 */
namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public sealed class GetAccountStateRequest : IRequest<GetAccountStateResponse>
    {
        public required string IndexUri { get; init; }
    }
}
