/*
 * OAuth 1.0a credentials store the token and the token secret as plain Token and Secret XML
 * elements. UsingSecureCredential keeps its default of false, so nothing goes through the
 * credential store.
 */
using System.Xml.Linq;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// Represents credentials of type OAuth 1.0a
    /// </summary>
    public class OAuth10ACredentialsInfo : CredentialsInfo
    {
        private const string TokenNode = "Token";
        private const string TokenSecretNode = "Secret";
        public string Token { get; set; }
        public string TokenSecret { get; set; }

        public override LoginType LoginType
        {
            get { return LoginType.OAuth10A; }
        }

        protected override void Initialize(XElement xml)
        {
            Token = xml.GetElementVal(TokenNode);
            TokenSecret = xml.GetElementVal(TokenSecretNode);
        }
        /// <summary>
        /// The appended element names match what Initialize reads back, and they follow the base
        /// LoginType element.
        /// </summary>
        internal override XElement Serialize()
        {
            XElement retVal = base.Serialize();
            retVal.Add(new XElement(TokenNode, Token));
            retVal.Add(new XElement(TokenSecretNode, TokenSecret));
            return retVal;
        }



    }
}
