/*
 * Basic login pairs a user name, kept as a plain XML element, with a password held in the base
 * class's SecureString. The password is never written to the XML. Because UsingSecureCredential is
 * true, the password is stored and read through Advapi32 under the account's key.
 */
using System.Xml.Linq;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// Represents credentials of type Basic
    /// </summary>
    public class BasicCredentialsInfo : CredentialsInfo
    {
        private const string UserNameNode = "UserName";
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password
        /// </summary>
        public string Password
        {
            get { return base.SecureCredential; }
            set { base.SecureCredential = value; }
        }

        protected override void Initialize(XElement xml)
        {
            UserName = xml.GetElementVal(UserNameNode);
        }

        public override LoginType LoginType
        {
            get { return LoginType.Basic; }
        }

        /// <summary>
        /// Returning true makes the base Serialize write the password through Advapi32, and makes
        /// Load read it back.
        /// </summary>
        protected override bool UsingSecureCredential
        {
            get { return true; }
        }

        /// <summary>
        /// The base call stores the password first; the UserName element is then appended after
        /// LoginType.
        /// </summary>
        internal override XElement Serialize()
        {
            XElement retVal = base.Serialize();
            retVal.Add(new XElement(UserNameNode, UserName));
            return retVal;
        }
        
    }
}
