/*
 * Reads a Google Site's structure and turns it into the application's metadata objects: a single
 * file, a file found by title within a folder, a single folder, the folder tree of a site, and the
 * list of sites a user can reach. The retrying methods share one loop pattern: log in, run the
 * query, let ShouldRetry decide on failure, then log out and count down MaxRetryCount before the
 * next pass. Most methods need a site URL to be set already, and GetFoldersList(workspace) is the
 * method here that sets it. Failures end up logged and returned as null or as a list that may be
 * empty or partly filled, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using Google.GData.Client;
using Google.GData.Documents;
using Google.GData.Extensions;
using Google.GData.AccessControl;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using Solvatra.Providers.ServiceProviders.Google.Common;

namespace SolvaTra.ServiceProviders
{
     public partial class GoogleSitesServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// Queries the feed at fileId and parses its first entry into metadata. The result is null
        /// when the feed is null, the parse yields null, or every pass fails.
        /// </summary>
        public override SolvaTraFileMetadata GetFileMetadata(String fileId)
        {
            ArgChecker.AssertArgNotNull(fileId, "fileId");
            if (String.IsNullOrEmpty(GetSiteUrl()))
            {
                throw new InvalidOperationException("Sites API doesn't support such operation.");
            }

            // The loop breaks before the decrement once tries reaches zero. With MaxRetryCount =
            // 3, passes run with tries 3, 2, 1 and 0, so it allows at most MaxRetryCount + 1
            // attempts.
            int tries = MaxRetryCount;
            bool repeatRequest = false;
            SolvaTraFileMetadata fileMetadata = null;

            while (true)
            {
                // Both values are reset on each pass, so a failed pass cannot return a result left
                // over from an earlier one.
                repeatRequest = false;
                fileMetadata = null;
                Login(Credentials);
                AtomFeed feed;
                
                try
                {
                    FeedQuery query = new FeedQuery(fileId);
                    feed = ServiceHolder.Service.Query(query);

                    if (feed == null)
                    {
                        LoggerManager.Logger.Debug("File with id" + fileId + " couldn't be found");
                    }
                    else
                    {
                        if (feed.Entries[0] != null)
                        {
                            fileMetadata = ParseFileMetadata(feed.Entries[0]);
                        }

                        if (fileMetadata == null)
                        {
                            LoggerManager.Logger.Debug("null");
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggerManager.Logger.Debug("Exception occurred: " + e);
                    // ShouldRetry also receives the remaining count. Whatever it returns, the
                    // check below still stops the loop once tries is zero.
                    repeatRequest = ShouldRetry(e, tries);
                }

                if (!repeatRequest || tries <= 0)
                {
                    break;
                }
                LoggerManager.Logger.Debug("File metadata unavailable. No of tries left: " + tries);
                Logout();
                tries--;
            }

            return fileMetadata;
        }

        /// <summary>
        /// Loads the whole folder's metadata through GetFileMetadataByFolderId and returns the
        /// first entry whose title matches fileTitle. Any exception from that lookup is logged and
        /// turned into null.
        /// </summary>
        public override SolvaTraFileMetadata GetFileMetadata(String folderId, String fileTitle)
        {
            if (String.IsNullOrEmpty(GetSiteUrl()))
            {
                throw new InvalidOperationException("Sites API doesn't support such operation.");
            }

            List<SolvaTraFileMetadata> folderMetadata;
            try
            {
                LoggerManager.Logger.Info("Get file metadata for folder: " + folderId);
                folderMetadata = GetFileMetadataByFolderId(folderId);
            }
            catch (Exception e)
            {
                LoggerManager.Logger.Error("Cannot get metadata for file [" + fileTitle + "] in folder: " + folderId + e);
                return null;
            }

            if (folderMetadata != null && folderMetadata.Any())
            {
                LoggerManager.Logger.Debug("Folder metadata retrived. Content:" + folderMetadata);
                LoggerManager.Logger.Info("Searching for file by title.");

                // Trailing slashes are trimmed from stored titles only, so a stored "Reports/"
                // matches a fileTitle of "Reports", but a fileTitle of "Reports/" matches neither.
                SolvaTraFileMetadata file = folderMetadata.FirstOrDefault(
                    file1 => file1.Title.TrimEnd(new[] { '/' }) == fileTitle
                );

                LoggerManager.Logger.Debug("Metadata for file [" + fileTitle + "] in folder [" + folderId + (file == null ? "] NOT found" : "] retrived: " + file));
                return file;
            }
            LoggerManager.Logger.Debug("No file metadata found.");
            return null;
        }

        /// <summary>
        /// FolderLookup carries the id, this provider and the result slot into LoadFolder.
        /// RunWithRetry drives that call, and the method returns whatever LoadFolder left in
        /// lookup.Folder.
        /// </summary>
        public override SolvaTraFolder GetFolderMetadata(String folderId)
        {
            FolderLookup lookup = new FolderLookup();
            lookup.FolderId = folderId;
            lookup.Provider = this;
            // The check runs on lookup.FolderId after it has been copied from folderId, so a null
            // argument still fails here before any network call.
            ArgChecker.AssertArgNotNull(lookup.FolderId, "folderId");
            if (String.IsNullOrEmpty(GetSiteUrl()))
            {
                throw new InvalidOperationException("Sites API doesn't support such operation.");
            }

            LoggerManager.Logger.Info("Retrieving folder metadata.");
            lookup.Folder = null;
            RunWithRetry(lookup.LoadFolder);
            return lookup.Folder;
        }

        /// <summary>
        /// The workspace-less overload always throws, because a site has to be named through a
        /// workspace.
        /// </summary>
        public override List<SolvaTraFolder> GetFoldersList()
        {
            throw new InvalidOperationException("Sites API doesn't support such operation.");
        }

        /// <summary>
        /// Builds a tree with a synthetic root for the site and the site's top-level content
        /// entries beneath it. Each subtree comes from BuildFolderTree over the full entry array.
        /// </summary>
        public override List<SolvaTraFolder> GetFoldersList(SolvaTraWorkspace workspace)
        {
            ArgChecker.AssertArgNotNull(workspace, "workspace");
            LoggerManager.Logger.Debug("Retrieving list of folders in Google Site.");
            LoggerManager.Logger.Info("Workspace URI: {0}", workspace.Uri);
            // The site URL is stored first because BuildFeedUrl and GetSiteUrl, used below, both
            // depend on it.
            SetSiteUrl(workspace.Uri);

            int tries = MaxRetryCount;
            bool repeatRequest = false;
            List<SolvaTraFolder> folderList;
            while (true)
            {
                repeatRequest = false;
                LoggerManager.Logger.Debug("Authentication tries left: " + tries);
                Login(Credentials);

                // The page size is set both in the URL and on the query so that one request can
                // cover up to 100000 entries.
                string contentUri = BuildFeedUrl(SitesFeedType.Content);
                contentUri += "?max-results=100000";
                FeedQuery query = new FeedQuery(contentUri);
                query.NumberToRetrieve = 100000;


                // The list is rebuilt on every pass. If the last pass fails after the root is
                // added, the caller still receives the list as far as it got.
                folderList = new List<SolvaTraFolder>();

                try
                {
                    // The pretty-print header can only be attached to a GDataRequestFactory, so
                    // any other factory makes the method give up and return null, without a retry.
                    GDataRequestFactory gdataRequest = ServiceHolder.Service.RequestFactory as GDataRequestFactory;
                    if (gdataRequest == null)
                    {
                        LoggerManager.Logger.Debug("Sites service is used in batch mode. Aborting retrieving folder list");
                        return null;    // Sites service is used in batch mode, this method cannot be service
                    }
                    
                    gdataRequest.CustomHeaders.Add("X-Prettyprint: 1");
                    AtomEntry[] retrivedFolders;
                    try
                    {
                        LoggerManager.Logger.Debug("Retrieving entries from folder feed.");
                        retrivedFolders = GoogleProvidersCommon.GetByQuery<SitesService>(query, ServiceHolder);
                        LoggerManager.Logger.Debug("[" + retrivedFolders.Length + "] folders retrived.");
                    }
                    finally
                    {
                        // The header is removed also when GetByQuery throws, so it doesn't stay in
                        // CustomHeaders for the next pass.
                        gdataRequest.CustomHeaders.Remove("X-Prettyprint: 1");
                    }
                    // The root represents the site itself, with a null UniqueId and the site URL
                    // as its name. It stays at index 0, and every top-level folder is attached
                    // under it.
                    SolvaTraFolder rootFolder = new SolvaTraFolder(GetSiteUrl(), this)
                    {
                        UniqueId = null,
                        IsRoot = true
                    };
                    folderList.Add(rootFolder);
                    LoggerManager.Logger.Debug("Folder list retrived.");



                    LoggerManager.Logger.Debug("Parsing feed to list of folders.");
                    foreach(AtomEntry entry in retrivedFolders)
                    {
                        // An entry that carries no link with the parent relation counts as top
                        // level. Entries that do have a parent are skipped here and are expected
                        // to be reached inside BuildFolderTree.
                        Boolean root = true;
                        for (int i = 0; i < entry.Links.Count; i++) 
                        {
                                if (entry.Links[i].Rel == "http://schemas.google.com/sites/2008#parent")
                                {
                                    root = false;
                                }
                        }
                        if (root == true)
                        {
                            SolvaTraFolder folder = BuildFolderTree(retrivedFolders, entry);
                            folderList[0].Folders.Add(folder);
                        }

                    }
                    // At this point folderList holds only the root, since top-level folders sit in
                    // its Folders collection, so the logged count is 1.
                    LoggerManager.Logger.Debug("Folders data parsed [" + folderList.Count + "] folders found.");
                }
                catch (Exception e)
                {
                    LoggerManager.Logger.Debug("Exception occurred: " + e);
                    repeatRequest = ShouldRetry(e, tries);
                }

                if (!repeatRequest || tries <= 0)
                {
                    break;
                }
                LoggerManager.Logger.Debug("List of folders unavailable. No of tries left: " + tries);
                Logout();
                tries--;
            }


            LoggerManager.Logger.Debug("GoogleSitesWorkspace upload finished.");
            return folderList;
        }

        /// <summary>
        /// Lists every site visible to the logged-in user as a workspace with a URI and a name,
        /// retrying like the other feed queries.
        /// </summary>
        public override List<SolvaTraWorkspace> GetWorkspaceList()
        {
            LoggerManager.Logger.Debug("Retrieving list of workspaces (Google Sites).");
            int tries = MaxRetryCount;
            bool repeatRequest = false;
            List<SolvaTraWorkspace> workspaceList;
            while (true)
            {
                repeatRequest = false;

                LoggerManager.Logger.Debug("Authentication tries left: {0}", tries);
                Login(Credentials);


                string uri;
                // For an Apps account the feed path uses the text after the first '@' of the user
                // name. Otherwise it uses the lowercased SitesFeedType.Site name, "site", in that
                // position.
                if (CheckIsAppsAccount(Credentials.UserName))
                {
                    uri = String.Format(@"https://sites.google.com/feeds/{0}/{1}/{2}?max-results=100000",
                                            "site", Credentials.UserName.Substring(Credentials.UserName.IndexOf("@") + 1),
                                            "-");
                }
                else
                {
                    uri = String.Format(@"https://sites.google.com/feeds/{0}/{1}/{2}?max-results=100000",
                                            "site", SitesFeedType.Site.ToString().ToLower(),
                                             "-");
                }

                FeedQuery query = new FeedQuery(uri);
                query.NumberToRetrieve = 100000;
 
                // The list is recreated on each pass, so after repeated failures the caller gets
                // an empty or partly filled list rather than null.
                workspaceList = new List<SolvaTraWorkspace>();
       
                try
                {
                    LoggerManager.Logger.Debug("Retrieving entries from Google Site feed.");
                    AtomEntry[] retrivedSites = GoogleProvidersCommon.GetByQuery<SitesService>(query, ServiceHolder);
                    LoggerManager.Logger.Debug("Google Site retrived: [" + retrivedSites.Length + "]");

                    foreach (AtomEntry siteEntry in retrivedSites)
                    {
                        SolvaTraWorkspace workspace = new SolvaTraWorkspace();
                        // Each site entry becomes a workspace, with its alternate link as Uri and
                        // its title text as Name. That Uri is what GetFoldersList(workspace) later
                        // passes to SetSiteUrl.
                        workspace.Uri = siteEntry.AlternateUri.ToString();
                        workspace.Name = siteEntry.Title.Text;

                        workspaceList.Add(workspace);
                    }
                    LoggerManager.Logger.Debug("Folders data parsed [" + workspaceList.Count + "] workspaces found.");
                }
                catch (Exception e)
                {
                    LoggerManager.Logger.Debug("Exception occurred: " + e);
                    repeatRequest = ShouldRetry(e, tries);
                }

                if (!repeatRequest || tries <= 0)
                {
                    break;
                }
                LoggerManager.Logger.Debug("List of workspaces unavailable. No of tries left " + tries);
                Logout();
                tries--;
            }

            LoggerManager.Logger.Debug("Retrieving list of workspaces finished.");
            return workspaceList;
        }

    }
}
