using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Net;

using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.AccessControl;

using NLog;

using SolvaTra.Common.Objects;

namespace SolvaTra.ServiceProviders
{
    /// <summary>
    /// Google Sites service provider for SolvaTra. 
    /// </summary>
    public partial class GoogleSitesServiceProvider : AbstractServiceProvider
    {
        #region constants

        private const string AppName = "SolvaTra";
        private const string ClientName = "SolvaTra";
        private const string ApiVersion = "4.0";

        private const string BadRequestCode = "400";
        private const string ForbiddenCode = "403";
        private const string NotFoundCode = "404";
        private const string NotFoundStatusCode = "404";
        private const string ConflictCode = "409";
        private const string PreconditionFailedCode = "412";
        private const string ServerErrorCode = "500";
        private const string ServiceUnavailableCode = "503";

        /// <summary>
        /// The number of retries if a request to the service provider fails.
        /// </summary>
        private const int MaxRetryCount = 5;

        #endregion

        #region fields

        private readonly Hashtable ResourceCache;
        private NetworkCredential Credentials;
        private bool IsLoggedIn;
        private string UserEmail;
        private string SiteName;
        private string SiteUrl;

        #endregion // fields

        #region site url

        private string GetSiteUrl()
        {
            return SiteUrl;
        }

        private void SetSiteUrl(string value)
        {
            // Only null is rejected here. An empty string is stored and passed to ParseSiteUrl.
            if (value == null)
            {
                throw new ArgumentNullException();
            }

            SiteUrl = value;
            // Stores the value before parsing it, so the field holds the new URL even if
            // ParseSiteUrl throws.
            ParseSiteUrl(SiteUrl);
        }

        #endregion

        #region public properties

        public override string ProviderName
        {
            get
            {
                return "Google Sites";
            }
        }

        #endregion // public properties

        #region ISolvaTraProvider members
        /// <summary>
        /// Gets the initialization data of this service provider.
        /// </summary>
        /// <returns>Initialization data.</returns>
        public override string GetInitializationData()
        {
            return GetSiteUrl();
        }

        /// <summary>
        /// Initialized this provider instance by using given initialization data.
        /// </summary>
        /// <param name="initializationData">Initialization data.</param>
        public override void Initialize(string initializationData)
        {
            // A null or empty value leaves the current site URL unchanged instead of throwing.
            if (!String.IsNullOrEmpty(initializationData))
            {
                SetSiteUrl(initializationData);
            }
        }

        /// <summary>
        /// Creates a new subfolder to the specified parent folder. There can not be two
        /// folders with the same name on one folder.
        /// </summary>
        /// <param name="folderName">The name of the new folder.</param>
        /// <param name="parentFolder">
        /// Parent folder to create the folder on (SolvaTra folder or workspace).
        /// </param>
        /// <returns>Newly created folder.</returns>
        public override SolvaTraFolder CreateFolder(
            string folderName, SolvaTraFolder parentFolder)
        {
            // Empty or whitespace-only names are rejected with ArgumentNullException, not
            // ArgumentException.
            if (String.IsNullOrWhiteSpace(folderName))
            {
                throw new ArgumentNullException("folderName");
            }

            if (parentFolder == null)
            {
                throw new ArgumentNullException("parentFolder");
            }

            LogManager.GetCurrentClassLogger().Info(StringTable.Messages.mk1X6cchw(5224));

            // The parent is resolved before the create, and only once. The retry loop in
            // CreateSiteFolder does not resolve it again.
            ResolveFolderKey(parentFolder);

            return CreateSiteFolder(folderName, parentFolder);
        }

        /// <summary>
        /// Creates the specified folder on the workspace external root.
        /// </summary>
        /// <param name="folderName">Folder name</param>
        /// <param name="workspace">Workspace that will contain folder</param>
        /// <returns>Newly created folder.</returns>
        public override SolvaTraFolder CreateFolder(
            string folderName, SolvaTraWorkspace workspace)
        {
            // Same name rule as the folder overload: whitespace-only names are rejected.
            if (String.IsNullOrWhiteSpace(folderName))
            {
                throw new ArgumentNullException("folderName");
            }

            if (workspace == null)
            {
                throw new ArgumentNullException("workspace");
            }

            LogManager.GetCurrentClassLogger().Info(StringTable.Messages.mk1X6cchw(5370));
            LogManager.GetCurrentClassLogger().Info(StringTable.Messages.mk1X6cchw(5470), workspace.Uri);

            // The site is taken from the workspace URI. SetSiteUrl throws if that URI is null, and
            // parses it before the create is sent.
            SetSiteUrl(workspace.Uri);

            // Null parent places the new page at the site root.
            return CreateSiteFolder(folderName, null);
        }
        
        /// <summary>
        /// Creates a new subfolder to the specified parent folder at the "root" of folders - 
        /// the given "parent folder" may be null.
        /// </summary>
        /// <param name="folderName">The name of the new folder.</param>
        /// <param name="parentFolder">Parent folder to create the folder on (SolvaTra folder or
        /// workspace), null for root.
        /// </param>
        /// <returns>Newly created folder.</returns>
        private SolvaTraFolder CreateSiteFolder(
            string folderName, SolvaTraFolder parentFolder)
        {
            // Counts down once per retry. It is never reset inside the loop.
            int retriesLeft = MaxRetryCount;
            Uri siteFeedUri;
            Stream stream;
            bool retry;
            SolvaTraFolder newFolder;

            do
            {
                retry = false;
                LogManager.GetCurrentClassLogger().Info(
                    String.Format(StringTable.Messages.mk1X6cchw(5642), retriesLeft));
                // Reset on every pass, so if the last attempt fails and no retry follows, the
                // method returns null rather than a folder from an earlier pass.
                newFolder = null;
                // Try to login, if the login was not successful, we have a problem.
                Login(this.Credentials);
                // Trimming again on later passes changes nothing. The same trimmed name is used
                // for both the title and the page name check.
                folderName = folderName.Trim();

                AtomCategory newAtomCategory = new AtomCategory(
                    StringTable.Messages.mk1X6cchw(5758),
                    new AtomUri(StringTable.Messages.mk1X6cchw(5858)));
                newAtomCategory.Label = StringTable.Messages.mk1X6cchw(5936);

                // The entry gets one category, a title, a page name extension and content. It gets
                // a parent link only when a parent folder is given.
                SiteEntry newEntry = new SiteEntry();
                newEntry.Categories.Add(newAtomCategory);

                newEntry.Title = new AtomTextConstruct(AtomTextConstructElementType.Title, folderName);

                XmlDocument doc = new XmlDocument();
                XmlNode node = doc.CreateNode(XmlNodeType.Element,
                    StringTable.Messages.mk1X6cchw(5962),
                    StringTable.Messages.mk1X6cchw(5976),
                    StringTable.Messages.mk1X6cchw(5996));

                // The page name element gets the folder name only when IsValidPageName accepts it.
                // Otherwise a new GUID is used, so the title still shows the folder name while the
                // page name differs on every attempt.
                if (IsValidPageName(folderName))
                {
                    node.InnerText = folderName;
                }
                else
                {
                    node.InnerText = Guid.NewGuid().ToString();
                }

                newEntry.ExtensionElements.Add(new XmlExtension(node));

                newEntry.Content.Type = StringTable.Messages.mk1X6cchw(6072);
                newEntry.Content.Content = StringTable.Messages.mk1X6cchw(6086);

                // Rebuilt on every pass from the current site URL, which SetSiteUrl may have
                // changed before this call.
                siteFeedUri = new Uri(BuildFeedUrl(SitesFeedType.Content));

                // if the parent is not root..
                if (parentFolder != null)
                {
                    // create the atom link we put
                    AtomLink linkParent = new AtomLink();
                    linkParent.Rel = "http://schemas.google.com/sites/2008#parent";
                    linkParent.HRef = new AtomUri(parentFolder.Uri);
                    linkParent.Type = StringTable.Messages.mk1X6cchw(6206);

                    newEntry.Links.Add(linkParent);
                }

                stream = null;

                try
                {
                    // POST the Atom entry to the Site feed URI:    
                    LogManager.GetCurrentClassLogger().Info("Creating a new folder");
                    
                    stream = ServiceHolder.Service.EntrySend(siteFeedUri, newEntry, GDataRequestType.Insert);
                    
                    LogManager.GetCurrentClassLogger().Info("Request sent");
                    AtomFeed siteFeed = new AtomFeed(siteFeedUri, ServiceHolder.Service);
                    siteFeed.Parse(stream, AlternativeFormat.Atom);
                    LogManager.GetCurrentClassLogger().Info("Response parsed");
                    // close the stream
                    stream.Close();
                    LogManager.GetCurrentClassLogger().Info("Stream closed");

                    LogManager.GetCurrentClassLogger().Info(
                        String.Format("Got results back: {0}", siteFeed.Entries.Count));

                    LogManager.GetCurrentClassLogger().Info(
                        "Title: " + siteFeed.Entries[0].Title.Text);
                    
                    // The folder is built from the first entry of the parsed response.
                    newFolder = ParseFolder(siteFeed.Entries[0]);
                    
                    LogManager.GetCurrentClassLogger().Info("GOT FOLDER! name: {0}, url {1}",
                        newFolder.Name, newFolder.Uri);
                }
                catch (Exception excep)
                {
                    LogManager.GetCurrentClassLogger().Info(
                        String.Format("Warning: Has occurred a ´{0}´, retrying...", excep));
                    // CheckExceptionAndRetry decides from the exception and the remaining count
                    // whether this failure is retried. Any exception it does not throw again ends
                    // here.
                    retry = CheckExceptionAndRetry(excep, retriesLeft);
                }
                finally
                {
                    LogManager.GetCurrentClassLogger().Info("finally");
                    // Stream is still null when EntrySend threw. On success it was already closed
                    // above, and closing a stream a second time is allowed.
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }

                // A retry happens only when CheckExceptionAndRetry asks for one and retries
                // remain. Starting from MaxRetryCount = 5, that allows one first attempt plus up
                // to five retries, six sends in all. Logout before the next pass means the Login
                // at the top of the loop starts a new session.
                if (retry && retriesLeft > 0)
                {
                    LogManager.GetCurrentClassLogger().Info(StringTable.Messages.mk1X6cchw(7386));
                    retriesLeft--;
                    Logout();
                }
                else
                {
                    retry = false;
                }
            } while (retry); // Only retry when the http call to the server fails.

            LogManager.GetCurrentClassLogger().Info("return");
            return newFolder;
        }

        /// <summary>
        /// Moves the given folder to the given destination folder.
        /// </summary>
        /// <param name="sourceFolder">Folder.</param>
        /// <param name="parentDestinationFolder">Destination folder.</param>
        public override void MoveFolder(SolvaTraFolder sourceFolder,
            SolvaTraFolder parentDestinationFolder)
        {
            string sourceDomain;
            string destinationDomain;
            int retriesLeft;
            bool retry;

            if (sourceFolder == null)
            {
                throw new ArgumentNullException("sourceFolder");
            }

            if (parentDestinationFolder == null)
            {
                throw new ArgumentNullException("parentDestinationFolder");
            }

            LogManager.GetCurrentClassLogger().Info(StringTable.Messages.mk1X6cchw(7698));
            LogManager.GetCurrentClassLogger().Info(
                StringTable.Messages.mk1X6cchw(7794) + sourceFolder.Uri +
                StringTable.Messages.mk1X6cchw(7932) + parentDestinationFolder.Uri);

            sourceDomain = sourceFolder.WorkspaceUri;
            destinationDomain = parentDestinationFolder.WorkspaceUri;

            // Workspace URIs are compared without regard to case. A move across sites throws here,
            // before any login or request is made.
            if (!String.Equals(sourceDomain, destinationDomain, StringComparison.OrdinalIgnoreCase))
            {
                // moving between different sites is not supported
                throw new ApplicationException(StringTable.Messages.mk1X6cchw(7970));
            }

            // Runs once, before the retry loop, so retries reuse the resolved source folder.
            ResolveFolderKey(sourceFolder);

            retriesLeft = MaxRetryCount;
            do
            {
                retry = false;
                // Try to login, if the login was not successful, we have a problem.
                Login(this.Credentials);

                try
                {
                    // Fetched again on each attempt, so the update is built from the entry as the
                    // service returns it now, not from a copy left over from a failed pass.
                    AtomEntry entry = ServiceHolder.Service.Get(sourceFolder.Uri);

                    // Walks the list backwards so RemoveAt does not shift the next unvisited link
                    // into the current index. Every link with that relation is removed before the
                    // new parent link is added.
                    for (int i = entry.Links.Count - 1; i >= 0; i--)
                    {
                        if (entry.Links[i].Rel == StringTable.Messages.mk1X6cchw(8072))
                        {
                            entry.Links.RemoveAt(i);
                        }
                    }

                    AtomLink linkParent = new AtomLink();
                    linkParent.Rel = StringTable.Messages.mk1X6cchw(8162);
                    linkParent.HRef = new AtomUri(parentDestinationFolder.Uri);
                    linkParent.Type = StringTable.Messages.mk1X6cchw(8252);

                    entry.Links.Add(linkParent);

                    ServiceHolder.Service.Update(entry);

                    LogManager.GetCurrentClassLogger().Info(StringTable.Messages.mk1X6cchw(8296));
                }
                catch (Exception e)
                {
                    LogManager.GetCurrentClassLogger().Info(
                        String.Format("Warning: Has occurred a ´{0}´, retrying...", e));
                    // Same decision as in CreateSiteFolder. A failure that is not retried returns
                    // from the method without reporting an error.
                    retry = CheckExceptionAndRetry(e, retriesLeft);
                }

                // Same retry rule as in CreateSiteFolder: at most five retries after the first
                // attempt, each preceded by a logout.
                if (retry && retriesLeft > 0)
                {
                    LogManager.GetCurrentClassLogger().Info(StringTable.Messages.mk1X6cchw(8500));
                    retriesLeft--;
                    Logout();
                }
                else
                {
                    retry = false;
                }
            } while (retry); // Only retry when the http call to the server fails.

            LogManager.GetCurrentClassLogger().Info("return");
        }

        #endregion
    }
}
