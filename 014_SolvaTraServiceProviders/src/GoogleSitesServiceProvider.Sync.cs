/*
 * Private helpers of the Google Sites provider. They keep a per-account "last checked" stamp
 * inside one delimited user option and put a proxy on the shared GData service. They also map
 * page-kind names to Sites schema URIs, probe once and then cache whether an account belongs to a
 * hosted domain, pick the site URL from an object's Atom id, and build a folder tree from a flat
 * array of Atom entries. Config is read through GetConfigUserOptions and written through
 * SaveProviderSettings on m_mconfig. Queries go through ServiceHolder.Service, so the proxy setup
 * has to run before them to take effect.
 */
using System;
using System.Net;
using Google.GData.Client;
using Solvatra.Providers.ServiceProviders.Google.GoogleSites.Account;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Config.Account;

namespace SolvaTra.ServiceProviders
{
    public partial class GoogleSitesServiceProvider : AbstractServiceProvider
    {
        #region Private
        /// <summary>
        /// Records the date on which the sites of the current account were last checked
        /// </summary>
        private void SyncSitePages()
        {
            logger.Trace("Start");
            // bUpdate becomes true when the account has no stamp or its stamp is before today, and
            // only then is the option rewritten.
            bool bUpdate = false;
            try
            {
                string[] partsUrn = null;
                string tagId = null;
                bool bFound = false;
                DateTime oldDate;
                DateTime newDate;
                string strNewVal;
                int i;

                string oldVal = (string)this.m_mconfig.GetConfigUserOptions((ConfigManager.SettingName.Update_Sites));
                // The option holds entries "userName|shortDate" joined by CONFIG_SPLIT.
                // RemoveEmptyEntries drops the empty piece before the leading delimiter that the
                // rewrite below produces when the account already had an entry; a null option
                // throws and ends in the catch.
                partsUrn = oldVal.Split(new string[] { "CONFIG_SPLIT" }, StringSplitOptions.RemoveEmptyEntries);
                tagId = string.Empty;
                bFound = false;
                //look for the entry of the current account
                for (i = 0; i < partsUrn.Length; i++)
                {
                    // An entry without '|' makes IndexOf return -1 and Substring throw, which ends
                    // the method in the catch without saving. The user name match is
                    // case-sensitive.
                    if (string.Compare(partsUrn[i].Substring(0, partsUrn[i].IndexOf("|")), Credentials.UserName) == 0)
                    {
                        tagId = partsUrn[i].Substring(partsUrn[i].IndexOf("|") + 1,
                                                      partsUrn[i].Length - partsUrn[i].IndexOf("|") - 1);
                        bFound = true;
                        break;
                    }
                }

                // A missing entry and "user|" with nothing after the bar both count as never
                // checked.
                if (string.IsNullOrEmpty(tagId))
                {
                    bUpdate = true;
                }
                else
                {
                    // The stamp was written with the current culture's short date format and is
                    // parsed with the same culture. Re-parsing the short date strings drops the
                    // time of day, so only calendar days are compared: a stamp from yesterday
                    // compares below today and triggers an update, while today's stamp compares
                    // equal and does not.
                    newDate = Convert.ToDateTime(tagId);
                    newDate = Convert.ToDateTime(newDate.ToShortDateString());
                    oldDate = DateTime.Now;
                    oldDate = Convert.ToDateTime(oldDate.ToShortDateString());
                    if (newDate.CompareTo(oldDate) < 0)
                    {
                        bUpdate = true;
                    }
                }

                if (bUpdate)
                {
                    strNewVal = string.Empty;
                    // If found, the entry is overwritten in place and strNewVal starts empty;
                    // otherwise the new entry leads and the existing entries follow it.
                    if (bFound)
                    {
                        partsUrn[i] = Credentials.UserName + "|" + DateTime.Now.ToShortDateString();
                    }
                    else
                    {
                        strNewVal = Credentials.UserName + "|" + DateTime.Now.ToShortDateString();
                    }
                    //now create the new string value
                    for (i = 0; i < partsUrn.Length; i++)
                    {
                        strNewVal += "CONFIG_SPLIT" + partsUrn[i];
                    }

                    this.m_mconfig.SaveProviderSettings(ConfigManager.SettingName.Update_Sites, strNewVal);
                }
            }
            catch (Exception e)
            {
                logger.Trace(String.Format("{0} {1} ", "Error during provider update checking",Misc.printException(e)));
            }
            logger.Trace("End");
        }
        /// <summary>
        /// Configures the proxy of the Google service from the user options
        /// </summary>
        private void ConfigureProxyAndService()
        {
            logger.Trace("Start");
            string useProxySetting = (string)m_mconfig.GetConfigUserOptions(ConfigManager.SettingName.UseProxy);
            logger.Trace("Use proxy option: " + useProxySetting);
            bool useProxy;
            try
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case and returns false
                // for null; any other text throws and is treated as no proxy.
                useProxy = Convert.ToBoolean(useProxySetting);
            }
            catch
            {
                useProxy = false;
            }
            string prxamt = string.Empty;
            string prxport = string.Empty;

            if (useProxy)
            {
                try
                {
                	prxamt = (string)m_mconfig.GetConfigUserOptions(ConfigManager.SettingName.ProxyServer);
                    prxport = (string)m_mconfig.GetConfigUserOptions(ConfigManager.SettingName.ProxyPort);
                    // The cast requires the service's request factory to be a GDataRequestFactory.
                    // Otherwise the catch only logs, and the factory's proxy is left unchanged.
                    GDataRequestFactory registrar = (GDataRequestFactory)ServiceHolder.Service.RequestFactory;
                    // A non-numeric port throws in Convert.ToInt32 before the factory is touched.
                    WebProxy objProxy = new WebProxy(prxamt, Convert.ToInt32(prxport));
                    // The proxy authenticates with the process's default credentials and is
                    // skipped for local addresses.
                    objProxy.Credentials = CredentialCache.DefaultCredentials;
                    objProxy.BypassProxyOnLocal = true;

                    registrar.Proxy = objProxy;

                    logger.Trace("Proxy configuration: " + objProxy.Address);
                }
                catch (Exception e)
                {
                    logger.Trace("Proxy address: " + prxamt, "Proxy port: " + prxport);
                    logger.Trace(String.Format("{0} {1} ", "Error during proxy connecting",Misc.printException(e)));
                }
            }
            else
            {
                logger.Trace("Initiating connection, not using proxy.");
            }
            logger.Trace("End");
        }

        /// <summary>
        /// Fills the resource cache
        /// </summary>
        private void PopulateSyncParameters()
        {
            // Short page-kind names map to Google Sites schema URIs; the _Rev keys hold the
            // revision variants.
            ResourceCache.Add("SitePage", "http://schemas.google.com/sites/2008#chunks");
            ResourceCache.Add("FilingCabinetPage", "http://schemas.google.com/sites/2008#filecabinet");
            ResourceCache.Add("FileCabinetPage_Rev", "http://schemas.google.com/sites/2008#revisions-filecabinet");
            ResourceCache.Add("ListPage", "http://schemas.google.com/sites/2008#listitem");
            ResourceCache.Add("ListPage_Rev", "http://schemas.google.com/sites/2008#revisions-listitem");
            ResourceCache.Add("WebPage", "http://schemas.google.com/sites/2008#webpage");
        }


        /// <summary>
        /// This function checks to see if the user has Google Apps Account
        /// </summary>
        private bool CheckIsAppsAccount(string email)
        {
            logger.Trace("Start");
            // Without stored settings for this address, the method returns false and probes
            // nothing.
            AccountSettings googleSitesSettings = SettingsManager.getAccount(email, Provider.GOOGLE_SITES_DOCUMENTS);

            if (googleSitesSettings != null)
            {
                GoogleSitesAccountSettings googleAccount = new GoogleSitesAccountSettings(googleSitesSettings);
                // IsAppsAccount is nullable. A stored true or false is returned directly, so the
                // probe runs only until one conclusive result has been saved.
                if (googleAccount.IsAppsAccount == null)
                {
                    //if we are still not sure, we make a test request query of the site, if it succeeds
                    //we are working with an apps account.
                    string strPullUrl = string.Format("https://sites.google.com/feeds/{0}/{1}{2}",
                                                        GoogleSitesServiceProvider.SitesFeedType.Site.ToString().ToLower(),
                                                        Credentials.UserName.Substring(email.IndexOf('@') + 1),
                                                        "/feeds/site/?alt=atom&showDeleted=true");

                    try
                    {
                        // A failed login returns false without saving, so the next call probes
                        // again.
                        Login(this.Credentials);
                    }
                    catch (Exception e)
                    {
                        logger.Trace(String.Format("{0} {1} ", "Error during apps account checking", Misc.printException(e)));
                        return false;
                    }
                    try
                    {
                        FeedQuery query = new FeedQuery(strPullUrl);

                        ServiceHolder.Service.Query(query);
                        // Any successful query of the domain's site feed marks the account as a
                        // hosted-domain account. A request refused by the server marks it as not
                        // one and is saved; login, network or server failures are not saved.
                        googleAccount.IsAppsAccount = true;
                    }
                    catch (GDataRequestException e)
                    {
                        HttpWebResponse response = e.Response as HttpWebResponse;
                        // No HTTP response or a 5xx status counts as inconclusive. Any other
                        // status, such as a 4xx refusal, records false.
                        if (response == null || (int)response.StatusCode >= 500)
                        {
                            logger.Trace(String.Format("{0} {1} ", "Error during apps account checking", Misc.printException(e)));
                            return false;
                        }
                        googleAccount.IsAppsAccount = false;
                    }
                    catch (Exception e)
                    {
                        logger.Trace(String.Format("{0} {1} ", "Error during apps account checking", Misc.printException(e)));
                        return false;
                    }
                    // Saving only follows a conclusive probe, so later calls take the cached
                    // value.
                    SettingsManager.saveAccount(googleAccount);
                }
                logger.Trace("Is apps account: " + googleAccount.IsAppsAccount.Value);
                return googleAccount.IsAppsAccount.Value;
            }
            return false;
        }

        /// <summary>
        /// Sets the site url of the given folder
        /// </summary>
        private void ResolveFolderKey(SolvaTraFolder rFolder)
        {
            // The Atom id becomes the site URL. The cast throws if the attribute is not a string,
            // and a missing or empty id throws InvalidOperationException before SetSiteUrl runs.
            string strGenUrl = (string)rFolder.getAttribute(GoogleSitesServiceProvider.GenericXmlAttributes.AtomId);
            if (!string.IsNullOrEmpty(strGenUrl))
            {
                logger.Info("Folder site url: {0}", strGenUrl);
                SetSiteUrl(strGenUrl);
            }
            else
            {
                throw new InvalidOperationException("None contains id.");
            }
        }
        /// <summary>
        /// Sets the site url of the given file
        /// </summary>
        private void ResolveFileKey(SolvaTraFileMetadata iomObject)
        {
            string strGenUrl;

            // Same rule as for folders: a non-string attribute throws on the cast, and a missing
            // or empty id throws before SetSiteUrl.
            strGenUrl = (string)iomObject.getAttribute(GoogleSitesServiceProvider.GenericXmlAttributes.AtomId);
            if (!string.IsNullOrEmpty(strGenUrl))
            {
                logger.Info("File site url: {0}", strGenUrl);
                SetSiteUrl(strGenUrl);
            }
            else
            {
                throw new InvalidOperationException("None contains id.");
            }
        }
        /// <summary>
        /// Builds the folder of the given entry together with its sub folders
        /// </summary>
        private SolvaTraFolder BuildFolderTree(AtomEntry[] pAtomEntryArray, AtomEntry ate)
        {
            logger.Trace("Start");
            // The tree is built depth first. Each call scans the whole array for entries linking
            // to ate as parent and recurses into them, so a tree of n folders takes n full scans
            // of the array.
            SolvaTraFolder rFolder = ParseFolder(ate);

            foreach (AtomEntry entry in pAtomEntryArray)
            {
                for (int i = 0; i < entry.Links.Count; i++)
                {
                    AtomLink link = entry.Links[i];
                    // A child matches when a link's Rel contains "#parent" and its href contains
                    // ate's id URI as a substring. Children are added in array order.
                    if (link.Rel.Contains("#parent") && link.HRef.Content.Contains(ate.Id.AbsoluteUri))
                    {
                        rFolder.Folders.Add(BuildFolderTree(pAtomEntryArray, entry));
                    }
                }
            }

            logger.Trace("Folder name: " + rFolder.DirName);
            logger.Trace("Folder path: " + rFolder.Path);
            logger.Trace("Completed FindFolder");

            return rFolder;
        }

        /// <summary>
        /// Binds the object to this provider. It must be a SolvaTraFileMetadata, otherwise the cast
        /// throws InvalidCastException.
        /// </summary>
        private void HandleSyncObject(ISolvaTraObject syncObject)
        {
            ((SolvaTraFileMetadata)syncObject).SetProvider(this);
        }

        #endregion Private

    }
}
