/*
 * OAuth credentials split their values across three kinds of storage. The client id, refresh token
 * and expiration are plain XML elements. The access token is written to XML only after encryption
 * to Base64 through SolvaTraEncryption. The token secret lives in the base class's SecureString
 * and is persisted through Advapi32, since UsingSecureCredential is true.
 */
using System.Xml.Linq;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// Represents credentials of type OAuth
    /// </summary>
    public class OAuthCredentialsInfo : CredentialsInfo
    {
        private const string ClientIdNode = "ClientId";
        private const string AccessTokenNode = "AccessToken";
        private const string RefreshTokenNode = "RefreshToken";
        private const string ExpirationNode = "Expiration";

        /// <summary>
        /// Assigning TokenSecret builds a new SecureString copy. Account is not copied, so the
        /// clone has none until one is assigned, and it cannot reach the credential store before
        /// then.
        /// </summary>
        public OAuthCredentialsInfo Clone()
        {
            return new OAuthCredentialsInfo()
                       {
                           ClientId = ClientId,
                           RefreshToken = RefreshToken,
                           TokenSecret = TokenSecret,
                           SecureCredentialRetrievalError = SecureCredentialRetrievalError,
                           Expiration = Expiration,
                           AccessToken = AccessToken,
                           IsDirty = IsDirty
                       };
        }

        public string ClientId { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string TokenSecret
        {
            get { return SecureCredential; }
            set { SecureCredential = value; }
        }
        public long Expiration { get; set; }

        public override LoginType LoginType
        {
            get { return LoginType.OAuth; }
        }
        protected override bool UsingSecureCredential { get { return true; } }

        protected override void Initialize(XElement xml)
        {
            ClientId = xml.GetElementVal(ClientIdNode);
            RefreshToken = xml.GetElementVal(RefreshTokenNode);
            Expiration = xml.GetElementLongVal(ExpirationNode);

            string accessTokenString = xml.GetElementVal(AccessTokenNode);
            // A missing or empty element skips decryption, leaving AccessToken at its current
            // value.
            if(!string.IsNullOrEmpty(accessTokenString))
            {
                AccessToken = SolvaTraEncryption.DecryptFromBase64String(accessTokenString);
            }
        }
        internal override XElement Serialize()
        {
            // With no access token, null content makes an empty AccessToken element, which
            // Initialize then skips.
            string accessTokenString = null;
            if(!string.IsNullOrEmpty(AccessToken))
            {
                accessTokenString = SolvaTraEncryption.EncryptToBase64String(AccessToken);
            }
            // The base call also stores or deletes the token secret before the plain elements are
            // appended.
            XElement retVal = base.Serialize();
            retVal.Add(new XElement(ClientIdNode, ClientId));
            retVal.Add(new XElement(RefreshTokenNode, RefreshToken));
            retVal.Add(new XElement(ExpirationNode, Expiration));
            retVal.Add(new XElement(AccessTokenNode, accessTokenString));
            return retVal;
        }
    }
}
