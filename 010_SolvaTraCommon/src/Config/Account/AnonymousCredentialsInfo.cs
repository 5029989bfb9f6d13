/*
 * Anonymous login: Initialize reads nothing and only the base LoginType element is serialized, so
 * no secret is ever stored.
 */
using System.Xml.Linq;

namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// Represents credentials of type Anonymous
    /// </summary>
    public class AnonymousCredentialsInfo : CredentialsInfo
    {
        protected override void Initialize(XElement xml)
        {
        }

        public override LoginType LoginType
        {
            get { return LoginType.Anonymous; }
        }
    }
}
