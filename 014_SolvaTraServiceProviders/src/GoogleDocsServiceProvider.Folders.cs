/*
 * Folder operations for the Google Docs provider: look up one folder's metadata, build the whole
 * folder tree under a synthetic per-user root, and log in. All three share the `isLoggedIn`,
 * `credentials` and `documentsRequest` fields; `Login` must succeed before either query can use
 * `documentsRequest`. Both queries run a retry loop: when an exception's text contains one of a
 * few listed messages and retries remain, they call `Logout`, count down and try again. Any other
 * failure goes to a shared exception handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Google.Documents;
using Google.GData.Client;
using Google.GData.Documents;
using SolvaTra.Common.Extensions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using Solvatra.Providers.ServiceProviders.Google.Common;

namespace SolvaTra.ServiceProviders
{
    public partial class GoogleDocsServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// Returns the synthetic root without any network call when given the root id. Otherwise it
        /// returns the first entry whose title exactly matches part of the id, or null when no
        /// entry matches.
        /// </summary>
        public override SolvaTraFolder GetFolderMetadata(string folderId)
        {
            LoggerManager.Logger.Debug("GetFolderMetadata: IN");
            LoggerManager.Logger.Debug("GetFolderMetadata: folderId #" + folderId);
            folderId.AssertArgNotNullOrEmpty("folderId");
            if (folderId.Equals(GoogleDocsQueryAttributes.RootFolderQuery))
            {
                return CreateUserFolder();
            }
            // Counts the retries left, so there can be `MaxRetryCount`+1 attempts. With 2: a
            // retryable failure leaves 1, then 0; on the third failure `bTryAgain == 0` routes to
            // the handler and the loop ends.
            var bTryAgain = MaxRetryCount;
            var isNeedToRelogin = false;
            SolvaTraFolder folder = null;
            do
            {
                // Reset on each pass so that only a retryable failure of this pass keeps the loop
                // going.
                isNeedToRelogin = false;
                LoggerManager.Logger.Debug("GetFolderMetadata: retry #" + bTryAgain);
                // Starts each attempt at null, so a pass that throws cannot return a folder.
                folder = null;
                if (!isLoggedIn)
                {
                    Login(credentials);
                }
                try
                {
                    LoggerManager.Logger.Debug("GetFolderMetadata: query for folder");
                    string folderIdString;
                    string collectionLink;

                    // Only `collectionLink` is used, as the exact title to search for;
                    // `folderIdString` is discarded.
                    SplitUrl(folderId, out collectionLink, out folderIdString);

                    var fq = new FeedQuery(GoogleDocsQueryAttributes.QueryResource + "?title-exact=true&showfolders=true&title=" + collectionLink);

                    var myAtomFeedDocsList = documentsRequest.Service.Query(fq);
                    LoggerManager.Logger.Debug("GetFolderMetadata: got query response");
                    if (myAtomFeedDocsList != null)
                    {
                        LoggerManager.Logger.Debug("GetFolderMetadata: got folders: " + myAtomFeedDocsList.Entries.Count);
                    }
                    else
                    {
                        LoggerManager.Logger.Debug("GetFolderMetadata: got no response");
                    }
                    // If several folders share the title, only the first entry is used.
                    if (myAtomFeedDocsList != null && myAtomFeedDocsList.Entries.Count > 0 && myAtomFeedDocsList.Entries[0] != null)
                    {
                        folder = CreateFolderFromEntry(myAtomFeedDocsList.Entries[0]);
                    }
                    if (folder != null)
                    {
                        LoggerManager.Logger.Debug("GetFolderMetadata: folder found");
                    }
                    else
                    {
                        LoggerManager.Logger.Debug("GetFolderMetadata: folder not found");
                    }
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Debug("Got error while getting folder metadata: " + ex);
                    // `&&` binds tighter than `||`. The handler runs when no retries are left or
                    // when the text matches none of the listed messages; otherwise the pass is
                    // marked for retry.
                    if (bTryAgain == 0 || !ex.ToString().Contains("new NotImplementedException();") && !ex.ToString().Contains("Invalid request URI") && !ex.ToString().Contains("Invalid column name") && !ex.ToString().Contains("Bad Gateway") && !ex.ToString().Contains("Internal Server Error"))
                        // if this is a limitation of the remote we return it to him and not crash
                    {
                        HandleExceptionAndDecideWhenToThrowOrNot(ex);
                    }
                    else
                    {
                        isNeedToRelogin = true;
                    }
                }
                // Exits on success, on a handled error, or when the retries are used up.
                if (!isNeedToRelogin || bTryAgain <= 0)
                {
                    break;
                }
                LoggerManager.Logger.Debug("GetFolderMetadata: bTryAgain > 0, re-login");
                Logout();
                bTryAgain--;
            } while (true);

            LoggerManager.Logger.Debug("GetFolderMetadata: OUT");
            return folder;
        }

        /// <summary>
        /// Get list of the folders
        /// </summary>
        /// <returns></returns>
        public override List<SolvaTraFolder> GetFoldersList()
        {
            LoggerManager.Logger.Debug("GetFoldersList: IN");
            LoggerManager.Logger.Debug("GetFoldersList: login");
            // Same retry counting as `GetFolderMetadata`, but with fewer retryable messages.
            var bTryAgain = MaxRetryCount;
            do
            {
                var isNeedToRelogin = false;
                LoggerManager.Logger.Debug("GetFoldersList: retry #" + bTryAgain);
                // Called on every pass. `Login` does nothing while `isLoggedIn` is true, so it
                // only reconnects when the flag is false.
                Login(credentials);

                // Built fresh on each pass, so a retried attempt doesn't keep folders from a
                // failed one.
                var foldersList = new List<SolvaTraFolder>();
                var fpQuery = new FeedQuery(GoogleDocsQueryAttributes.FolderFeeds);
                try
                {
                    var requestFactory = documentsRequest.Service.RequestFactory as GDataRequestFactory;
                    if (requestFactory == null)
                    {
                        LoggerManager.Logger.Debug("GetFoldersList: can't get data request");
                        // Returns null here, not an empty list, when the service's factory is not
                        // a `GDataRequestFactory`.
                        return null;
                    }
                    // The custom header is added only for this one feed query and removed
                    // afterwards, also when the query throws, since the factory is shared.
                    requestFactory.CustomHeaders.Add(GoogleDocsQueryAttributes.AddExceptQueryParam);

                    AtomEntry[] myAtomFeedDocsList;
                    try
                    {
                        LoggerManager.Logger.Debug("GetFoldersList: query for feeds");
                        myAtomFeedDocsList = GoogleProvidersCommon.GetByQuery<DocumentsService>(fpQuery, documentsRequest);
                        LoggerManager.Logger.Debug("GetFoldersList: number of feeds: {0}", myAtomFeedDocsList.Length);
                    }
                    finally
                    {
                        requestFactory.CustomHeaders.Remove(GoogleDocsQueryAttributes.AddExceptQueryParam);
                    }

                    // The root is added first, so `foldersList[0]` below is always this root
                    // folder.
                    var folder = CreateUserFolder();

                    foldersList.Add(folder);

                    LoggerManager.Logger.Debug("GetFoldersList: root folder added");
                    LoggerManager.Logger.Debug("GetFoldersList: build the snapshot hierarchy");

                    // Only entries passing `HasOnlyValidLinks` become direct children of the root.
                    // Their own subtrees are found by searching the full, unfiltered array.
                    foreach (var entry in myAtomFeedDocsList.Where(HasOnlyValidLinks))
                    {
                        var newDir = BuildFolderHierarchy(myAtomFeedDocsList, entry);
                        if (newDir != null)
                        {
                            foldersList[0].Folders.Add(newDir);
                        }
                    }
                    LoggerManager.Logger.Debug("GetFoldersList: done build the snapshot hierarchy");
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Debug("Got error in GetFolderSnapshot : " + ex);
                    if (bTryAgain == 0 || !ex.ToString().Contains("Invalid request URI") && !ex.ToString().Contains("Bad Gateway") && !ex.ToString().Contains("Internal Server Error"))
                        // if this is a limitation of the remote we return it to him and not crash
                    {
                        // After the handler, if it doesn't throw, the method returns whatever was
                        // built. That can be an empty list or one holding only the root.
                        HandleSyncException(ex);
                    }
                    else
                    {
                        isNeedToRelogin = true;
                    }
                }
                if (!isNeedToRelogin || bTryAgain <= 0)
                {
                    LoggerManager.Logger.Debug("GetFoldersList: OUT");
                    return foldersList;
                }

                LoggerManager.Logger.Debug("GetFoldersList: bTryAgain > 0, re-login");
                Logout();
                bTryAgain--;
            } while (true);
        }
  
        /// <summary>
        /// Creates the root folder
        /// </summary>
        /// <returns>the created root folder</returns>
        private SolvaTraFolder CreateUserFolder()
        {
            SolvaTraFolder data = null;
            do
            {
                // Wraps the user name in `#` marks, e.g. "user" becomes "#user#".
                data = new SolvaTraFolder(this) { Name = "#" + GetUserName(credentials) + "#" };
            } while (false);
            // The root query value doubles as the root's id, which lets `GetFolderMetadata`
            // recognise it and skip the server query.
            data.ServerUniqueId = GoogleDocsQueryAttributes.RootFolderQuery;
            data.isFolderConstructed = true;
            return data;
        }

        private SolvaTraFolder BuildFolderHierarchy(AtomEntry[] atomFeedDocsList, AtomEntry curEntry)
        {
            SolvaTraFolder curDir = null, newFolder = null;
            do
            {
                LoggerManager.Logger.Debug("CreateFoldersHieracy: IN");
                // `CreateFolderFromEntry` never returns null, so this method always returns a
                // folder and the null check below never skips a child.
                curDir = CreateFolderFromEntry(curEntry);
                // Scans every entry for each folder visited, so building the tree takes time
                // quadratic in the number of entries.
                for (var i = 0; i < atomFeedDocsList.Length; i++)
                {
                    var tmpEntry = atomFeedDocsList[i];
                    // An entry counts as a child when one of its parent links names the current
                    // entry. The recursion has no guard against cycles.
                    if (tmpEntry.Links.Any(atomLink => atomLink.Rel == ParentRelSchema && atomLink.HRef.Equals(curEntry.SelfUri.Content)))
                    {
                        newFolder = BuildFolderHierarchy(atomFeedDocsList, tmpEntry);
                        if (newFolder != null)
                        {
                            curDir.Folders.Add(newFolder);
                        }
                    }
                }
                LoggerManager.Logger.Debug("CreateFoldersHieracy: folder #" + curDir.FolderName);
                LoggerManager.Logger.Debug("CreateFoldersHieracy: id #" + curDir.ServerUniqueId);
                LoggerManager.Logger.Debug("CreateFoldersHieracy: OUT");
            } while (false);
            return curDir;
        }

        /// <summary>
        /// Maps a feed entry to a folder. The id comes from the entry's absolute Id URI and the
        /// name from its title; the edit link is kept under "EditUri" when the entry has one.
        /// </summary>
        private SolvaTraFolder CreateFolderFromEntry(AtomEntry curEntry)
        {
            SolvaTraFolder data = null;
            do
            {
                data = new SolvaTraFolder(this);
                data.ServerUniqueId = curEntry.Id.AbsoluteUri;
                data.FolderName = curEntry.Title.Text;
                if (curEntry.EditUri != null)
                {
                    data.Attributes.Add("EditUri", curEntry.EditUri.Content);
                }
            } while (false);
            return data;
        }

        /// <summary>
        /// Does nothing while already logged in, even if called with different credentials. The
        /// credentials are stored before the attempt, so they are kept even when login fails.
        /// </summary>
        public void Login(NetworkCredential userCredentials)
        {
            userCredentials.AssertArgNotNull("userCredentials");
            LoggerManager.Logger.Debug("Login: IN");
            LoggerManager.Logger.Debug("Login: user #" + GetUserName(userCredentials));
            LoggerManager.Logger.Debug(string.Format("Login: logged in #{0}", isLoggedIn));

            if (!isLoggedIn)
            {
                credentials = userCredentials;
                try
                {
                    var googleProvidersCredentials = new GDataCredentials(GetUserName(credentials), GetPassword(credentials));
                    LoggerManager.Logger.Debug("Login: create request settings");

                    // Auto-paging makes queries fetch every page of results, 100 entries per
                    // request.
                    var settings = new RequestSettings(GoogleDocsQueryAttributes.ApplicationName, googleProvidersCredentials)
                    {
                        AutoPaging = true,
                        PageSize = 100
                    };
                    var documentsRequest = new DocumentsRequest(settings);
                    // Pins the GData protocol version to 3.0 on this service.
                    documentsRequest.Service.ProtocolMajor = 3;
                    documentsRequest.Service.ProtocolMinor = 0;
                    this.documentsRequest = documentsRequest;
                    LoggerManager.Logger.Debug("Login: got connecntion response");

                    // Set before `ConfigureRequestFactory` runs. If that call throws, the catch
                    // below clears the flag again.
                    isLoggedIn = true;
                    ConfigureRequestFactory();
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Debug("Login: got error from google drive " + ex.Message);
                    isLoggedIn = false;
                    // The local `documentsRequest` is scoped to the try block, so this line clears
                    // the field and leaves no half-built connection.
                    documentsRequest = null;

                    HandleExceptionAndDecideWhenToThrowOrNot(ex);
                }
            }
            LoggerManager.Logger.Debug("Login: OUT");
        }
    }
}
