/*
 * Holds the single persisted link document, always stored under Id "1". Login and RefreshTokens
 * set the email and tokens. Link, FailLink and DeleteCloudData change the remote data uid and
 * version and require a logged-in state, and Unlink clears WasLinked and by default logs out. The
 * derived flags chain: IsLinked needs Email and Provisioned, which needs an active subscription,
 * both data fields and WasLinked.
 */
using Lordatec.CloudDrive.Agent.Common.VistaSoft;
using Lordatec.CloudDrive.Common.Documents;


namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public sealed class LinkStatus : IDocument
    {
        public const string DefaultId = "1";
        public string Id => DefaultId;

        public string? Email { get; private set; }
        private EncryptedToken _accessToken = EncryptedToken.Empty;
        private EncryptedToken _identityToken = EncryptedToken.Empty;
        private EncryptedToken _refreshToken = EncryptedToken.Empty;
        public EncryptedToken AccessToken
        {
            get { return _accessToken; }
            init { _accessToken = value; }
        }

        public EncryptedToken IdentityToken
        {
            get { return _identityToken; }
            init { _identityToken = value; }
        }

        public EncryptedToken RefreshToken
        {
            get { return _refreshToken; }
            init { _refreshToken = value; }
        }

        public bool IsLinked => Email != null && Provisioned;
        public bool Provisioned => HasActiveSubscription && VistaSoftDataUid != null && VistaSoftVersion != null && WasLinked;
        /// <summary>
        /// True when the stored data and WasLinked remain but a known subscription status is not
        /// Active, which tells this case apart from never having been linked.
        /// </summary>
        public bool ProvisionLostBecauseOfInactiveSubscription => HasSubscriptionStatus && !HasActiveSubscription && VistaSoftDataUid != null && VistaSoftVersion != null && WasLinked;
        public bool HasSubscriptionStatus => SubscriptionStatus.HasValue;
        public bool HasActiveSubscription => SubscriptionStatus == AgentSubscriptionStatus.Active;

        public AgentSubscriptionStatus? SubscriptionStatus { get; private set; }
        public bool Outdated { get; set; }
        public Version? RequiredAgentVersion { get; set; }
        public Uri? RequiredAgentDownloadUri { get; set; }
        /// <summary>
        /// Tokens are tested through the implicit string conversion, so one empty token among the
        /// three means not logged in.
        /// </summary>
        public bool IsLoggedIn => !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(_accessToken) && !string.IsNullOrEmpty(_identityToken) && !string.IsNullOrEmpty(_refreshToken);
        public Guid? VistaSoftDataUid { get; private set; }
        public Version? VistaSoftVersion { get; private set; }
        public bool HasCloudData { get; private set; }

        public bool WasLinked { get; private set; }

        public bool VistaSoftDataUidMatch(Guid? localVistaSoftDataUid)
        {
            // A null local uid never matches, even when the stored uid is also null.
            return localVistaSoftDataUid != null && IsLinked && VistaSoftDataUid == localVistaSoftDataUid;
        }

        public bool VistaSoftVersionMatch(Version? localVistaSoftVersion)
        {
            // && binds before ||. When unlinked, any supported local version passes. When linked,
            // the stored version must be set and not newer, so stored 2.1 against local 2.0 fails.
            return VistaSoftVersionHelper.IsVersionSupported(localVistaSoftVersion) && (!IsLinked || VistaSoftVersion != null && localVistaSoftVersion >= VistaSoftVersion);
        }

        public bool CanUpload(Guid? localVistaSoftDataUid, Version? localVistaSoftVersion, bool encryptionFileMissingOrCorrupt)
        {
            return IsLinked && VistaSoftDataUidMatch(localVistaSoftDataUid) && VistaSoftVersionMatch(localVistaSoftVersion)
                   && !encryptionFileMissingOrCorrupt;
        }

        public void Login(string email, string accessToken, string identityToken, string refreshToken)
        {
            Email = email;
            // Email is set first, and the tokens go through RefreshTokens, which turns null
            // strings into empty tokens via the implicit conversion.
            RefreshTokens(accessToken, identityToken, refreshToken);
        }

        public void RefreshTokens(string accessToken, string identityToken, string refreshToken)
        {
            _accessToken = accessToken;
            _identityToken = identityToken;
            _refreshToken = refreshToken;
        }

        public void Link(Guid vistaSoftDataUid, Version vistaSoftVersion)
        {
            // UpdateCloudData requires a logged-in state, so Link must follow Login; linking also
            // forces the subscription status to Active.
            UpdateCloudData(vistaSoftDataUid, vistaSoftVersion);
            SubscriptionStatus = AgentSubscriptionStatus.Active;
            WasLinked = true;
        }

        public void UpdateSubscriptionStatus(AgentSubscriptionStatus subscriptionStatus)
        {
            SubscriptionStatus = subscriptionStatus;
        }

        /// <summary>
        /// Unlink leaves the data uid, version and subscription status in place; only the logout
        /// clears email, tokens and HasCloudData.
        /// </summary>
        public void Unlink(bool logout = true)
        {
            WasLinked = false;
            if (logout)
            {
                Logout();
            }
        }

        /// <summary>
        /// Records the remote data but leaves WasLinked false, so Provisioned and IsLinked stay
        /// false.
        /// </summary>
        public void FailLink(Guid? vistaSoftDataUid, Version? vistaSoftVersion)
        {
            UpdateCloudData(vistaSoftDataUid, vistaSoftVersion);
            WasLinked = false;
        }

        public void DeleteCloudData()
        {
            // Passing nulls does not lower HasCloudData inside UpdateCloudData, so it is cleared
            // explicitly next.
            UpdateCloudData(null, null);
            HasCloudData = false;
            WasLinked = false;
        }

        public void UpdateVistaSoftVersion(Version vistaSoftVersion)
        {
            VistaSoftVersion = vistaSoftVersion;
        }

        public bool NotifyHasCloudData()
        {
            Check.Property(IsLoggedIn, nameof(IsLoggedIn));

            // Returns true only on the change from false to true, which lets callers save and
            // notify once.
            bool hadCloudDataAlreadyBefore = HasCloudData;
            HasCloudData = true;
            return !hadCloudDataAlreadyBefore;
        }

        #region Private Methods

        private void UpdateCloudData(Guid? vistaSoftDataUid, Version? vistaSoftVersion)
        {
            Check.Property(IsLoggedIn, nameof(IsLoggedIn));

            VistaSoftDataUid = vistaSoftDataUid;
            VistaSoftVersion = vistaSoftVersion;
            // HasCloudData is only raised here; it is lowered only in DeleteCloudData and Logout.
            if (vistaSoftDataUid != null && vistaSoftVersion != null)
            {
                HasCloudData = true;
            }
        }

        private void Logout()
        {
            Email = null;
            _accessToken = EncryptedToken.Empty;
            _identityToken = EncryptedToken.Empty;
            _refreshToken = EncryptedToken.Empty;
            HasCloudData = false;
        }

        #endregion Private Methods
    }
}
