/*
 * Builds a confirmation URL for deleting all account data. The backend first issues a deletion
 * uid, then a fresh login is prepared with a deletion scope, carrying the uid in the redirect URL
 * and in the nonce. The stored identity token and email serve as hints, so the same account has to
 * sign in again.
 */
using Duende.IdentityModel.Client;

using IDocumentRepository = Lordatec.CloudDrive.Common.Documents.IRepository<Lordatec.CloudDrive.Agent.Service.LordatecId.LinkStatus>;


namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public sealed class PrepareAllDataDeletionHandler : IRequestHandler<PrepareAllDataDeletionRequest, PrepareAllDataDeletionResponse>
    {
        private readonly ILordatecIdClient _lordatecIdClient;
        private readonly IPrepareAllDataDeletion _prepareDeletionClient;
        private readonly IDocumentRepository _linkStatus;

        public PrepareAllDataDeletionHandler(ILordatecIdClient lordatecIdClient, IPrepareAllDataDeletion prepareDeletionClient,
                                             IDocumentRepository linkStatus)
        {
            _lordatecIdClient = lordatecIdClient;
            _prepareDeletionClient = prepareDeletionClient;
            _linkStatus = linkStatus;
        }

        public async Task<PrepareAllDataDeletionResponse> Handle(PrepareAllDataDeletionRequest request, CancellationToken cancellationToken)
        {
            LinkStatus? status = await _linkStatus.GetAsync(LinkStatus.DefaultId);
            // A missing document converts to a null token string, so both a missing document and
            // an empty identity token fail this check.
            Check.State(!string.IsNullOrWhiteSpace(status?.IdentityToken), "Identity token is missing in the link status");

            EncryptedToken idToken = status.IdentityToken;

            Guid uid = await _prepareDeletionClient.PrepareAgentDataDeletion(cancellationToken);
            string? result = await _lordatecIdClient.PrepareLoginAsync(new Parameters
                                                                    {
                                                                        {"redirect_uri", $"{request.RedirectUri}?deletion_uid={uid:N}"},
                                                                        {"scope", "openid profile vscd_delete_account"},
                                                                        {"id_token_hint", idToken},
                                                                        {"prompt", "login consent"},
                                                                        {"max_age", "0"},
                                                                        {"nonce", $"{uid:D}"},
                                                                        {"login_hint", status.Email}
                                                                    }, cancellationToken);
            // PrepareLoginAsync returns null when the SSO service fails over HTTP, and that result
            // becomes a failed check here.
            Check.State(!string.IsNullOrEmpty(result), "Unable to reach DürrID");

            return new PrepareAllDataDeletionResponse
                   {
                       ConfirmationUrl = result
                   };
        }

        /// <summary>
        /// Supplies the deletion uid, and the returned Guid ties the confirmation login back to
        /// this deletion request.
        /// </summary>
        public interface IPrepareAllDataDeletion
        {
            Task<Guid> PrepareAgentDataDeletion(CancellationToken cancellationToken);
        }
    }
}
