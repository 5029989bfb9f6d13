/*
 * Windows integrated authentication keeps only the authentication type in XML. The cookie
 * container can be set only through the public constructor and is never serialized, so instances
 * created by Load always carry a null container.
 */
using System.Net;
using System.Xml.Linq;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// Represents credentials of type Windows Integrated Authentication
    /// </summary>
    public class WindowsCredentialsInfo : CredentialsInfo
    {
        private const string AuthenticationTypeNode = "AuthenticationType";

        /// <summary>
        /// This is the form Load uses: it starts as Automatic with no cookies, then Initialize
        /// overwrites the type from XML.
        /// </summary>
        internal WindowsCredentialsInfo() : this(WindowsAuthenticationType.Automatic, null)
        {
        }

        public WindowsCredentialsInfo(WindowsAuthenticationType authenticationType, CookieContainer cookieContainer)
        {
            AuthenticationType = authenticationType;
            CookieContainer = cookieContainer;
        }

        public override LoginType LoginType
        {
            get { return LoginType.WindowsAuthentication; }
        }

        public WindowsAuthenticationType AuthenticationType { get; private set; }
        public CookieContainer CookieContainer { get; private set; }

        protected override void Initialize(XElement xml)
        {
            AuthenticationType = xml.GetElementEnumVal<WindowsAuthenticationType>(AuthenticationTypeNode);
        }


        internal override XElement Serialize()
        {
            XElement retVal = base.Serialize();
            // The enum is written as its name, under the element that Initialize reads.
            retVal.Add(new XElement(AuthenticationTypeNode, AuthenticationType.ToString()));
            return retVal;
        }
    }
}
