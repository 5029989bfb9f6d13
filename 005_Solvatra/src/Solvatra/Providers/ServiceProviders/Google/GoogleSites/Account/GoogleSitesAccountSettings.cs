/*
 * Reads and writes Google Sites account data inside the inherited CustomProperties XML element,
 * and creates that root element on the first write. An optional IsAppsAccount child holds a
 * boolean. A Sites child holds one Site element per site, each with name and url attributes. Every
 * change to the list is a read-modify-write: the current Site elements are parsed into
 * GoogleSiteSettings objects, extended or filtered in memory, and then the whole Sites element is
 * rebuilt and swapped in. GetSites is the only reader that tolerates malformed XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Log;

namespace Solvatra.Providers.ServiceProviders.Google.GoogleSites.Account
{
    /// <summary>
    /// This class is used specifically for account settings that are specific to Google Sites account. i.e. they 
    /// cannot be generically saved as part of AccountSettings base class.
    /// While this is compatible with settings saved as part of base class, it does NOT work using the way that 
    /// custom properties are specificed for legacy implementation. But readding this setting would make it work.
    /// </summary>
    public class GoogleSitesAccountSettings : AccountSettings
    {
        /// <summary>
        /// Element and attribute names shared by the readers and writers so that stored XML
        /// round-trips; renaming one would orphan data already saved under the old name.
        /// </summary>
        private static class SiteXmlNames
        {
            public const String SitesElement = "Sites";
            public const String SiteElement = "Site";
            public const String NameAttribute = "name";
            public const String UrlAttribute = "url";
            public const String AppsAccountElement = "IsAppsAccount";
        }

        public GoogleSitesAccountSettings(AccountSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Indicates whether account being used is Google Apps account
        /// </summary>
        public bool? IsAppsAccount
        {
            // Returns null, not false, when the root or the IsAppsAccount element is missing, is
            // empty, or holds text that bool.TryParse rejects, such as "yes".
            get
            {
                if (this.CustomProperties != null)
                {
                    XElement appsElem = this.CustomProperties.Element(SiteXmlNames.AppsAccountElement);
                    Boolean appsVal;
                    if ((appsElem != null) && !String.IsNullOrEmpty(appsElem.Value) && bool.TryParse(appsElem.Value, out appsVal))
                    {
                        return appsVal;
                    }
                }
                return null;
            }
            set
            {
                // Nullable ToString gives "True" or "False", or an empty string for null, so
                // assigning null stores an empty element that the getter reads back as null.
                XElement appsElem = new XElement(SiteXmlNames.AppsAccountElement) { Value = value.ToString() };
                if (this.CustomProperties == null)
                {
                    this.CustomProperties = new XElement("CustomProperties");
                }
                XElement elem = this.CustomProperties.Element(SiteXmlNames.AppsAccountElement);
                // Replacing an existing element instead of adding another keeps a single
                // IsAppsAccount element, the one that Element() finds.
                if (elem == null)
                {
                    this.CustomProperties.Add(appsElem);
                }
                else 
                {
                    elem.ReplaceWith(appsElem);
                }
            }
        }

        public class GoogleSiteSettings
        {
            public String SiteName { get; set; }

            public String SiteUrl { get; set; }
        }

        /// <summary>
        /// Maps each Site child to a GoogleSiteSettings in document order; returns an empty array,
        /// never null, when there is no root or no Sites element.
        /// </summary>
        private GoogleSiteSettings[] InternalGetSites()
        {
            GoogleSiteSettings[] sites = null;
            if (this.CustomProperties != null)
            {
                XElement sitesElem = this.CustomProperties.Element(SiteXmlNames.SitesElement);
                if (sitesElem != null)
                {
                    var tmp = sitesElem.Elements(SiteXmlNames.SiteElement);
                    var mapped = tmp.Select( o => new GoogleSiteSettings() 
                    {
                        SiteName = XmlUtilities.GetAttributeVal(o, SiteXmlNames.NameAttribute),
                        SiteUrl = XmlUtilities.GetAttributeVal(o, SiteXmlNames.UrlAttribute),
                    });
                    sites = mapped.ToArray();
                }
            }
            if (sites == null)
            {
                sites = new GoogleSiteSettings[0];
            }
            return sites;
        }
 
        /// <summary>
        /// Builds a fresh Sites element from the array and replaces any existing one, so the stored
        /// list becomes exactly the given sites; a null or empty array leaves an empty Sites
        /// element. XAttribute rejects a null value, so each site needs a non-null name and url.
        /// </summary>
        private void InternalSetSites(GoogleSiteSettings[] sites)
        {
            XElement sitesElem = new XElement(SiteXmlNames.SitesElement);
            if (sites != null && sites.Any())
            {
                foreach (var site in sites)
                {
                    sitesElem.Add(new XElement(SiteXmlNames.SiteElement, new XAttribute(SiteXmlNames.NameAttribute, site.SiteName), new XAttribute(SiteXmlNames.UrlAttribute, site.SiteUrl)));
                }
            }

            if (this.CustomProperties == null)
            {
                this.CustomProperties = new XElement("CustomProperties");
            }
            XElement elem = this.CustomProperties.Element("Sites");
            if (elem == null)
            {
                this.CustomProperties.Add(sitesElem);
            }
            else
            {
                elem.ReplaceWith(sitesElem);
            }
        }


        public GoogleSiteSettings[] GetSites()
        {
            GoogleSiteSettings[] result;

            // Only XmlException is caught: it is logged as a warning and an empty list is
            // returned. AddSite and the Remove methods call InternalGetSites directly, so the same
            // exception reaches their callers.
            try
            {
                result = InternalGetSites();
            }
            catch (System.Xml.XmlException ex)
            {
                LoggerManager.Logger.WarnException("Couldn't load the list of sites from the settings file.", ex);
                result = new GoogleSiteSettings[0];
            }
            return result;
        }

        public void AddSite(GoogleSiteSettings site)
        {
            ArgChecker.AssertArgNotNull(site, "site");
            ArgChecker.AssertArgNotNullOrEmpty(site.SiteName, "site.SiteName");
            ArgChecker.AssertArgNotNullOrEmpty(site.SiteUrl, "site.SiteUrl");

            // There is no duplicate check: adding the same name and url twice stores two Site
            // elements, appended after the existing ones.
            var sites = new List<GoogleSiteSettings>(InternalGetSites());
            sites.Add(site);
            InternalSetSites(sites.ToArray());
        }

        public void RemoveSite(GoogleSiteSettings siteToRemove)
        {
            ArgChecker.AssertArgNotNull(siteToRemove, "siteToRemove");

            // Drops every entry whose name and url both match; with entries (A, u1) and (A, u2),
            // removing (A, u1) keeps (A, u2). If nothing matches, the list is rewritten unchanged.
            var sites = (from site in InternalGetSites()
                        where (site.SiteName != siteToRemove.SiteName || site.SiteUrl != siteToRemove.SiteUrl)
                        select site);

            InternalSetSites(sites.ToArray());
        }

        public void RemoveSiteByName(String siteName)
        {
            ArgChecker.AssertArgNotNullOrEmpty(siteName, "siteName");

            // Removes all entries with this name, whatever their url.
            var sites = (from site in InternalGetSites()
                         where (site.SiteName != siteName)
                         select site);

            InternalSetSites(sites.ToArray());
        }

        public void RemoveSiteByUrl(String siteUrl)
        {
            ArgChecker.AssertArgNotNullOrEmpty(siteUrl, "siteUrl");

            // Removes all entries with this url, whatever their name.
            var sites = (from site in InternalGetSites()
                         where (site.SiteUrl != siteUrl)
                         select site);

            InternalSetSites(sites.ToArray());
        }

    }
}
