using System.Windows.Forms;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Resources;

using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Documents;
using Google.GData.Extensions;

using SolvaTra.Common;
using RawFeed = Google.GData.Client.AtomFeed;
using SolvaTra.Common.Exceptions;
using IconsManager;


namespace SolvaTra.ServiceProviders
{
    /// <summary>
    /// Groups the Sites request and service types as nested classes so both are reached through
    /// this provider's name. Only SitesRequest adds a member (its constructor), so all request and feed
    /// behaviour comes from FeedRequest and MediaService as inherited.
    /// </summary>
    public partial class GoogleSitesServiceProvider : AbstractServiceProvider
    {
        #region Internal class
        /// <summary>
        /// Subclass of FeedRequest for Sites feed requests.
        /// </summary>
        public class SitesRequest : FeedRequest<GoogleSitesServiceProvider.SitesService>
        {
            public SitesRequest(RequestSettings settings)
                : base(settings)
            {
            }

#pragma warning disable CS1587 // XML comment is not placed on a valid language element
        }
        #endregion

#pragma warning restore CS1587 // XML comment is not placed on a valid language element
        #region Internal classes
        /// <summary>
        /// Subclass of Service to hook-up the feed classes.
        /// </summary>
        public class SitesService : MediaService
        {
#pragma warning disable CS1587 // XML comment is not placed on a valid language element
        }
        #endregion
    }
}
