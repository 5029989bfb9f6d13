/*
 * Session-based login credentials, held as a domain plus a cookie string made of "name=value"
 * pairs separated by ';'. The domain is normalized through GetUrlWithoutPath and must be set
 * before cookies. Parsing attaches every cookie to the domain's host, and reading filters cookies
 * by that domain. Initialize reads the Domain element and then the Cookie element from XML, and
 * Serialize writes both back, so a round trip passes through ParseCookies and GetCookieString.
 */
using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using log4net;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Account
{
    public class SessionBasedCredentialsInfo : CredentialsInfo
    {
        /// <summary>
        /// Any cookie whose name contains this string is left out of CookieString, so it is not
        /// written by Serialize.
        /// </summary>
        private const string JcapiTokenCookieName = "JCAPI-Token";

        private const string SessionCookieNode = "Cookie";
        private const string DomainNode = "Domain";

        private Uri _domain;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SessionBasedCredentialsInfo()
        {
        }

        /// <summary>
        /// Domain is assigned first because the CookieString setter throws without it.
        /// </summary>
        public SessionBasedCredentialsInfo(Uri domain, string cookiesString)
        {
            Domain = domain;
            CookieString = cookiesString;
        }

        /// <summary>
        /// The setter parses into Cookies, and the getter rebuilds the string from Cookies, so
        /// "a=1; b=2" reads back as pairs each ending in ';' with spaces removed.
        /// </summary>
        public string CookieString
        {
            get
            {
                if (Domain == null)
                {
                    throw new InvalidOperationException(
                        "Can't get Cookies, Domain is missing, set domain before getting cookies.");
                }

                return GetCookieString(Cookies);
            }
            set
            {
                if (Domain == null)
                {
                    throw new InvalidOperationException(
                        "Can't set Cookies, Domain is missing, set domain before setting cookies.");
                }

                Cookies = ParseCookies(value);
            }
        }

        /// <summary>
        /// Assigning this directly skips the Domain check that CookieString enforces.
        /// </summary>
        public CookieContainer Cookies { get; set; }

        public Uri Domain
        {
            get { return _domain; }
            set
            {
                // Only the part returned by GetUrlWithoutPath is kept, so URIs that differ only in
                // path produce the same Domain.
                var insecureDomain = new Uri(value.GetUrlWithoutPath());

                _domain = insecureDomain;
            }
        }

        public override LoginType LoginType
        {
            get { return LoginType.SessionBased; }
        }

        protected override void Initialize(XElement xml)
        {
            // Both elements are required. Domain is assigned before CookieString because the
            // setter needs it.
            string rawDomain = xml.GetElementVal(DomainNode, optional: false);
            Domain = new Uri(rawDomain);
            CookieString = xml.GetElementVal(SessionCookieNode, optional: false);
        }

        internal override XElement Serialize()
        {
            var userElement = base.Serialize();

            // Writes the Uri's string form, which Initialize turns back into a Uri.
            userElement.Add(new XElement(DomainNode, Domain));
            userElement.Add(new XElement(SessionCookieNode, CookieString));

            return userElement;
        }

        /// <summary>
        /// Splits on ';' and takes the text before the first '=' as the name and the rest as the
        /// value, with spaces trimmed. For example, " sid = a=b ;x" yields cookie "sid" with value
        /// "a=b", while "x" is logged and skipped. Empty input returns an empty container. A name
        /// the Cookie constructor rejects is logged, and parsing continues.
        /// </summary>
        public CookieContainer ParseCookies(string cookiesString)
        {
            string host = Domain.Host;

            var result = new CookieContainer();

            if (string.IsNullOrEmpty(cookiesString))
            {
                _log.Error("[SsoNetworkCredential.ParseCookies] Cookies are empty");
                return result;
            }

            string[] rawCookies = cookiesString.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);

            foreach (string rawCookie in rawCookies)
            {
                try
                {
                    int equalSignIndex = rawCookie.IndexOf('=');

                    if (equalSignIndex == -1)
                    {
                        _log.ErrorFormat("[SsoNetworkCredential.ParseCookies] Could not parse cookie: {0}", rawCookie);
                        continue;
                    }

                    string name = rawCookie.Substring(0, equalSignIndex).Trim();
                    string value = rawCookie.Substring(equalSignIndex).Trim().TrimStart('=').Trim();

                    // Each cookie is bound to the domain's host, and Expires is set to MaxValue so
                    // stored cookies never expire.
                    var cookie = new Cookie(name, value)
                    {
                        Domain = host,
                        Expires = DateTime.MaxValue
                    };
                    result.Add(cookie);
                }
                catch (Exception ex)
                {
                    _log.Error("Exception was thrown while adding cookie. caught and keep adding the rest of the cookies.", ex);
                }
            }

            return result;
        }

        internal string GetCookieString(CookieContainer cookieContainer)
        {
            // A null container returns null, which differs from the empty string returned when no
            // cookies match.
            if (cookieContainer == null) return null;

            var strBuilder = new StringBuilder();

            //raw[]Cookies aren't well serialized when using namespaces as cookies names.
            var cookiesByDomain = cookieContainer.GetCookies(Domain);
            var en = cookiesByDomain.GetEnumerator();
            while (en.MoveNext())
            {
                Cookie cookie = en.Current as Cookie;
                // The check uses Contains, not equality, so any name that includes the token name
                // is skipped.
                if (cookie.Name.Contains(JcapiTokenCookieName))
                {
                    continue;
                }
                strBuilder.AppendFormat("{0}={1};", cookie.Name, cookie.Value);
            }

            return strBuilder.ToString();
        }
    }
}
