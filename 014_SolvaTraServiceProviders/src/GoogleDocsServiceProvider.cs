/*
 * Creates and moves folders in Google Docs by exchanging Atom entries with the Documents List
 * feeds through documentsRequest.Service. Each method calls Login with the stored credentials
 * before it sends anything. A folder's SolvaTraId is the full id URI of its Atom entry, and the
 * special id ROOT_FOLDER stands for the account's top level. Before an id is placed in a request
 * URL, SplitUrl is used to take out the id part. Failures are logged and then passed to
 * HandleException, except the cases CreateFolder retries or ignores.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;

using Google.Documents;
using Google.GData.Client;

using SolvaTra.Common;
using SolvaTra.Common.Objects;

using NLog;

namespace SolvaTra.ServiceProviders
{
    /// <summary>
    /// This is the Google Docs service provider. It defines the Application Name (the
    /// name used to register the application in google) and the name of the service provider to be used.
    /// </summary>
    public partial class GoogleDocsServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// Both methods compare SolvaTraId with this same literal to decide whether a folder is the
        /// top level.
        /// </summary>
        private const string RootFolderLabel = "ROOT_FOLDER";
        private const string ParentRelSchema = "http://schemas.google.com/docs/2007#parent";
        private const string FolderKindSchema = "http://schemas.google.com/docs/2007#folder";
        private const string DocumentKindSchema = "http://schemas.google.com/docs/2007#document";
        private const string PresentationKindSchema = "http://schemas.google.com/docs/2007#presentation";
        private const string SpreadsheetKindSchema = "http://schemas.google.com/docs/2007#spreadsheet";
        private const string AccessRuleSchema = "http://schemas.google.com/acl/2007#accessRule";
        private const string KindSchema = "http://schemas.google.com/g/2005#kind";
        private const string FolderContentsUrlFormat = "http://docs.google.com/feeds/default/private/full/folder%3A{0}/contents";
        private const string FoldersListUrl = "http://docs.google.com/feeds/default/private/full/-/folder?showfolders=true";
        private const string PrivateFeedUrl = "https://docs.google.com/feeds/default/private/full";
        private const string AclUrlFormat = "https://docs.google.com/feeds/default/private/full/{0}/acl";
        private const string ColonEscape = "%3A";
        private const string ApplicationName = "SolvaTra";
        private const string ClientName = "SolvaTra";
        private const string ApiVersion = "4.0";
        private const string BadRequestCode = "400";
        private const string ForbiddenCode = "403";
        private const string NotFoundCode = "404";
        private const string ConflictCode = "409";
        private const string PreconditionFailedCode = "412";
        private const string InternalErrorCode = "500";
        private const string ServiceUnavailableCode = "503";
        private const string UnauthorizedMessage = "(401) Unauthorized.";
        private const string NotImplementedCode = "501";
        /// <summary>
        /// CreateFolder counts down from this value, so one folder takes at most six sends: the
        /// first try plus five retries.
        /// </summary>
        private const int MaxRetryCount = 5;
        private const string NoReplyAddress = "do-not-reply@mailer.example";
        private const string MailerPassword = "<mailer-password>";

        /// <summary>
        /// Passed to Login at the start of every CreateFolder pass and at the start of MoveFolder.
        /// </summary>
        private NetworkCredential credentials;
        private bool isLoggedIn = false;
        private readonly bool IsReadOnlySession = false;
        /// <summary>
        /// Its Service sends every insert, query and delete in these methods, and it is used only
        /// after Login has been called.
        /// </summary>
        private DocumentsRequest documentsRequest;

        /// <summary>
        /// Returns the Service provider name
        /// </summary>
        public override string ProviderName { get { return "Google Docs Storage"; } }

        /// <summary>
        /// This method creates a folder in the Google Docs service provider
        /// </summary>
        /// <param name="folderName">name of the folder to be created</param>
        /// <param name="parentFolder">Name of the parent folder where the folder is to be created</param>
        /// <returns>Google Folder object which has the properties like Name and SP Identifier</returns>
        public override SolvaTraFolder CreateFolder(String folderName, SolvaTraFolder parentFolder)
        {
            // An empty or null name is rejected here, before any network call is made.
            AssertArgNotNullOrEmpty(folderName, "folderName");
            logger.Debug("Creating Google folder");

            // Trace with the starting value 5: each Forbidden or Conflict failure lowers the count
            // by one. Attempts run at 5, 4, 3, 2, 1 and 0, and a failure at 0 goes to
            // HandleException instead of starting another pass.
            int retryCount = MaxRetryCount;
            SolvaTraFolder createdFolder;
            bool thresholdHit = false;

            do
            {
                // This is reset on every pass, so the loop stops after any pass that did not ask
                // for a retry.
                thresholdHit = false;
                logger.Debug("Retry count = " + retryCount);
                createdFolder = null;
                // Login runs on every pass because a retry ends with Logout.
                Login(credentials);

                AtomCategory catfolder = new AtomCategory("http://schemas.google.com/docs/2007#folder", new AtomUri("http://schemas.google.com/g/2005#kind"));
                catfolder.Label = "folder";
                AtomEntry folderEntry = new AtomEntry();
                folderEntry.Categories.Add(catfolder);
                folderEntry.Title = new AtomTextConstruct(AtomTextConstructElementType.Title, folderName);

                // With no parent, or with the root as parent, the folder is posted to the
                // top-level feed.
                string targetFolderUri = "https://docs.google.com/feeds/default/private/full";
                if ((null != parentFolder) &&
                    (parentFolder.SolvaTraId != "ROOT_FOLDER"))
                {
                    string parentPath;
                    string parentId;
                    SplitUrl(parentFolder.SolvaTraId, out parentPath, out parentId);
                    // For example, parent id abc gives the feed URL followed by
                    // /folder%3Aabc/contents, so the new folder is posted into that parent's
                    // contents.
                    targetFolderUri = targetFolderUri + String.Format("/{0}{1}/contents", "folder%3A", parentId);
                }

                Uri url = new Uri(targetFolderUri);
                Stream stream = null;
                try
                {
                    logger.Debug("Reading");
                    // Sends the folder entry as an insert and reads the server's reply as an Atom
                    // stream.
                    stream = documentsRequest.Service.EntrySend(url, folderEntry, GDataRequestType.Insert);
                    logger.Debug("Posted");

                    AtomFeed feed1 = new AtomFeed(url, documentsRequest.Service);
                    feed1.Parse(stream, AlternativeFormat.Atom);
                    logger.Debug("Loaded");
                    stream.Close();
                    logger.Debug("Read");
                    logger.Debug("Entries count = " + feed1.Entries.Count);
                    logger.Debug("Created entry id = " + feed1.Entries[0].Id.AbsoluteUri);
                    // The full id URI of the first returned entry becomes the folder's SolvaTraId,
                    // the same form SplitUrl breaks apart when this folder is later used as a
                    // parent or moved.
                    string folderId = feed1.Entries[0].Id.AbsoluteUri;
                    SolvaTraFolder returnFolder = new SolvaTraFolder(this);
                    returnFolder.Name = folderName;
                    returnFolder.SolvaTraId = folderId;
                    createdFolder = returnFolder;
                    logger.Debug("Google folder created " + folderName + " with GDocID=" + folderId);
                }
                catch (Exception ex)
                {
                    logger.Error("Creating Google folder failed " + ex);
                    // The exception type is not checked. The retry choice rests only on the words
                    // Forbidden or Conflict appearing in the exception text.
                    if ((ex.ToString().Contains(@"Forbidden")) ||
                        (ex.ToString().Contains(@"Conflict")))
                    {
                        if (retryCount > 0)
                            thresholdHit = true;
                        else
                            HandleException(ex);
                    }
                    else if (!ex.ToString().Contains(@"304"))
                        HandleException(ex);
                }
                finally
                {
                    logger.Debug("Closed");
                    if (null != stream)
                        stream.Close();
                }

                // Logging out here means the next pass starts over with a new Login.
                if ((thresholdHit) &&
                    (retryCount > 0))
                {
                    logger.Debug("Retrying folder creation");
                    retryCount--;
                    Logout();
                }
            } while ((thresholdHit) &&
                (retryCount >= 0));
            logger.Debug("Google folder creation finished");
            // Holds the new folder on success. It is null if the error text contained 304 and the
            // error was swallowed, or if HandleException returns without throwing.
            return createdFolder;
        }

        /// <summary>
        /// Moves one Google Doc folder to another
        /// </summary>
        /// <param name="sourceFolder">Source Google Docs Folder</param>
        /// <param name="parentDestinationFolder">Destination folder</param>
        public override void MoveFolder(SolvaTraFolder sourceFolder, SolvaTraFolder parentDestinationFolder)
        {
            Stream stream = null;
            string google_doc_id;
            string Path;

            AssertArgNotNull(sourceFolder, "sourceFolder");
            // A null or missing destination means the root, but the root itself can never be the
            // source.
            if (sourceFolder.SolvaTraId == "ROOT_FOLDER")
                throw new ArgumentException("Root folder cannot be moved", "sourceFolder");

            logger.Debug("Moving folder");
            logger.Debug("Source folder = " + sourceFolder.SolvaTraId);
            if (null != parentDestinationFolder)
                logger.Debug("Destination folder = {0}", parentDestinationFolder.SolvaTraId);

            // Unlike CreateFolder, there is no retry loop here. One failure goes straight to
            // HandleException.
            Login(credentials);

            try
            {
                SplitUrl(sourceFolder.SolvaTraId, out Path, out google_doc_id);

                // A null destination is treated the same as an explicit root destination.
                bool moveToRootFolder = (null == parentDestinationFolder) ||
                    (parentDestinationFolder.SolvaTraId == "ROOT_FOLDER");
                logger.Debug("moveToRootFolder = " + moveToRootFolder);

                //First, get the folder based on the entry name
                Uri u = new Uri("https://docs.google.com/feeds/default/private/full/" + google_doc_id);

                // Fetches the source folder's own entry. Its links are needed later to find the
                // access control list.
                stream = documentsRequest.Service.Query(u);

                // If no stream comes back, the method returns without moving anything and without
                // raising an error.
                if (stream == null)
                {
                    logger.Debug("Unable to get Folder stream");
                    return;
                }
                logger.Debug("Got stream for folder");

                AtomFeed feed = new AtomFeed(u, documentsRequest.Service);
                feed.Parse(stream, AlternativeFormat.Atom);
                logger.Debug("Loaded feed for folder");

                //To close the stream
                stream.Close();
                logger.Debug("Stream closed for folder");

                // Only a non-root destination gets an insert. A move to the root posts nothing and
                // only runs the access-list deletions below.
                if (!moveToRootFolder)
                {
                    string destFolderId;
                    string destPath;

                    SplitUrl(parentDestinationFolder.SolvaTraId, out destPath, out destFolderId);

                    // Uses the same folder%3A{id}/contents form that CreateFolder builds for a
                    // parent.
                    u = new Uri(String.Format(@"https://docs.google.com/feeds/default/private/full/folder%3A{0}/contents", destFolderId));

                    AtomCategory cat = new AtomCategory("http://schemas.google.com/docs/2007#parent", new AtomUri("http://schemas.google.com/docs/2007#folder"));

                    AtomEntry ae = new AtomEntry();
                    // The entry carries only the source id and a parent category. Posting it to
                    // the destination's contents feed places the existing folder there, and no new
                    // folder is created.
                    ae.Id = new AtomId(String.Format("{0}{1}{2}", "https://docs.google.com/feeds/default/private/full", "/", google_doc_id));
                    ae.Categories.Add(cat);

                    logger.Debug("Entry id = " + ae.Id.AbsoluteUri);

                    // The result is only logged. A null stream does not stop the access-list step
                    // below.
                    stream = documentsRequest.Service.EntrySend(u, ae, GDataRequestType.Insert);
                    //is entry updated
                    if (stream != null)
                    {
                        logger.Debug("Folder Updated");
                    }
                    else
                    {
                        logger.Debug("Folder update failed");
                    }
                }

                // Entries[0] is the source folder entry parsed from the query above.
                logger.Debug("Feed entry links count = " + feed.Entries[0].Links.Count);
                foreach (AtomLink link in feed.Entries[0].Links)
                {
                    // Only links with the access control list relation are handled. All other
                    // links are skipped.
                    if (link.Rel != "http://schemas.google.com/acl/2007#accessControlList")
                        continue;

                    string linkUri = link.HRef.Content;
                    string linkPath;
                    string linkId;
                    SplitUrl(linkUri, out linkPath, out linkId);
                    // The format puts linkPath, then %3A, then the source id, then /acl. For
                    // example, linkPath P and id X give P%3AX/acl.
                    Uri aclUri = new Uri(String.Format("{2}{0}{3}{1}", new object[] { "%3A", "/acl", linkPath, google_doc_id }));

                    logger.Debug("Link name = " + link.Rel);
                    logger.Debug("HRef = " + link.HRef.Content);
                    logger.Debug("Deleting " + aclUri.ToString());
                    // The star ETag makes the delete apply whatever the current version of the
                    // entry is.
                    documentsRequest.Service.Delete(aclUri, "*");
                    logger.Debug("Deleted");
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Failed to move folder", ex);
                HandleException(ex);
            }
            finally
            {
                logger.Debug("Closing folder");
                // The stream checked here is the one left from the destination insert, or from the
                // source query if no insert was made. It is still closed when an exception was
                // handled.
                if (null != stream)
                {
                    stream.Close();
                    logger.Debug("Folder move successful");
                }
            }

            logger.Debug("Folder Move successfully");
            return;
        }
    }
}
