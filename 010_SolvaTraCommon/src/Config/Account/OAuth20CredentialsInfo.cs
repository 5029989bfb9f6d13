/*
 * OAuth 2.0 credentials keep the token and its expiration as plain Token and Expiration XML
 * elements. Neither value uses the base class's secure store.
 */
using System.Xml.Linq;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// Represents credentials of type OAuth 2.0
    /// </summary>
    public class OAuth20CredentialsInfo : CredentialsInfo
    {
        private const string TokenNode = "Token";
        private const string TokenExpirationNode = "Expiration";
        public string Token { get; set; }
        /// <summary>
        /// Kept as the raw string read from XML; nothing here parses or checks it as a time.
        /// </summary>
        public string TokenExpiration { get; set; }

        public override LoginType LoginType
        {
            get { return LoginType.OAuth20; }
        }

        protected override void Initialize(XElement xml)
        {
            Token = xml.GetElementVal(TokenNode);
            TokenExpiration = xml.GetElementVal(TokenExpirationNode);
        }
        /// <summary>
        /// Token and Expiration are appended after LoginType, in the same element names Initialize
        /// reads.
        /// </summary>
        internal override XElement Serialize()
        {
            XElement retVal = base.Serialize();
            retVal.Add(new XElement(TokenNode, Token));
            retVal.Add(new XElement(TokenExpirationNode, TokenExpiration));
            return retVal;
        }



    }
}
