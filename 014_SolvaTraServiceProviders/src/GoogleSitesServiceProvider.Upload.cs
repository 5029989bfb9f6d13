/*
 * Searches, updates and uploads documents on a Google Sites workspace through the GData client,
 * and turns the Atom entries it gets back into SolvaTraFileMetadata. Each public operation checks
 * its arguments and then runs the same loop. The loop logs in, tries the work against the shared
 * ServiceHolder.Service, and on an exception asks ShouldRetry whether to log out and try again. It
 * allows at most MaxRetryCount extra attempts, so a count of 3 gives attempts logged x3, x2, x1
 * and x0. Exceptions are logged and swallowed, not rethrown, so callers see failure only in the
 * returned value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Google.GData.Client;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.ServiceProviders
{
    public partial class GoogleSitesServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// SetSiteUrl changes provider state, so the later BuildFeedUrl call inside SearchWithRetry
        /// targets this workspace; it has to run before the search.
        /// </summary>
        public override List<SolvaTraFileMetadata> Search(string query, SolvaTraWorkspace workspace)
        {
            ArgChecker.AssertArgNotNullOrEmpty(query, "query");
            ArgChecker.AssertArgNotNull(workspace, "workspace");
            LoggerManager.Logger.Debug("Entering GoogleSitesServiceProvider.Search()...");
            LoggerManager.Logger.Debug("query=" + query);
            LoggerManager.Logger.Info("Location of Sites Workspace : {0}", workspace.Uri);
            this.SetSiteUrl(workspace.Uri);
            return this.SearchWithRetry(query);
        }

        /// <summary>
        /// Retries by logging out and decrementing maxOfRetries until an attempt succeeds,
        /// ShouldRetry declines, or the counter reaches zero.
        /// </summary>
        private List<SolvaTraFileMetadata> SearchWithRetry(string query)
        {
            int maxOfRetries = MaxRetryCount;
            List<SolvaTraFileMetadata> listSolvaTraFileMetadata;

            do
            {
                bool shouldRetry = false;
                // The number logged is the count of retries still left, not the attempt number, so
                // it counts down.
                LoggerManager.Logger.Debug("Sites Search - Attempt:x" + maxOfRetries);
                // Login runs on every pass because a retry logs out before looping back.
                Login(this.Credentials);

                // Cleared on each pass so that a failed attempt before the list is built leaves
                // null rather than the previous attempt's result.
                listSolvaTraFileMetadata = null;
                try
                {
                    LoggerManager.Logger.Debug("Constructing the query...");
                    string queryAdjusted = query;
                    // A query that already starts with '?' is taken as a full query string and
                    // used as is. Otherwise it becomes a full-text search that also returns
                    // folders, e.g. "budget" becomes "?q=budget&showfolders=true&v=3". The query
                    // is not trimmed, only checked for its first non-blank character; a search
                    // term is escaped for the query string.
                    if (query.Trim()[0] != '?')
                    {
                        queryAdjusted = "?q=" + Uri.EscapeDataString(query) +"&showfolders=true&v=3";
                    }
                    // The query string is appended directly to the content feed URL, so
                    // queryAdjusted must begin with '?'.
                    FeedQuery feedQuery = new FeedQuery(this.BuildFeedUrl(SitesFeedType.Content) + queryAdjusted);
                    LoggerManager.Logger.Debug("Querying Sites, URI : " + feedQuery.Uri.AbsoluteUri);
                    AtomFeed atomFeed = ServiceHolder.Service.Query(feedQuery);

                    // A null feed returns null at once, with no retry and without the exit log.
                    if (atomFeed == null)
                    {
                        LoggerManager.Logger.Debug("Query returned null!");
                        return null;
                    }

                    listSolvaTraFileMetadata = new List<SolvaTraFileMetadata>();
                    for (int i = 0; i < atomFeed.Entries.Count; i++)
                    {
                        AtomEntry entry = atomFeed.Entries[i];
                        // Entries that ParseFileMetadata returns as null are skipped, so the list
                        // can be shorter than the feed.
                        SolvaTraFileMetadata fileMetadata = this.ParseFileMetadata(entry);
                        if (fileMetadata != null)
                        {
                            listSolvaTraFileMetadata.Add(fileMetadata);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Debug("Issues when querying Google Sites : " + ex);
                    shouldRetry = ShouldRetry(ex, maxOfRetries);
                }

                // Both tests are needed: even when ShouldRetry says yes, a counter at zero ends
                // the loop.
                if (shouldRetry && maxOfRetries > 0)
                {
                    LoggerManager.Logger.Debug("Search Sites will be retried...");
                    this.Logout();
                    maxOfRetries--;
                }
                else
                {
                    break;
                }
            } while (true);

            LoggerManager.Logger.Debug("Exiting GoogleSitesServiceProvider.Search()...");

            return listSolvaTraFileMetadata;
        }

        /// <summary>
        /// ResolveFileKey runs once before the loop, so every retry works on the same resolved
        /// metadata.
        /// </summary>
        public override SolvaTraFileMetadata UpdateFile(SolvaTraFileMetadata fileMetadata, string localFilePath, bool overwrite)
        {
            LoggerManager.Logger.Debug("Entering GoogleSitesServiceProvider.UpdateFile()...");
            ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");
            ArgChecker.AssertArgNotNullOrEmpty(localFilePath, "localFilePath");
            this.ResolveFileKey(fileMetadata);
            int maxOfRetries = MaxRetryCount;
            SolvaTraFileMetadata updatedFileMetadata;

            do
            {
                bool shouldRetry = false;
                LoggerManager.Logger.Debug("Update Sites - Attempt:x" + maxOfRetries);
                updatedFileMetadata = null;
                this.Login(this.Credentials);
                LoggerManager.Logger.Debug(string.Format("Updating {0} from {1}, overwrite = {2}", fileMetadata.Name, localFilePath, overwrite));

                try
                {
                    string title;
                    string etag;
                    this.SplitUserAndDomain(fileMetadata.Name, out title, out etag);

                    // The MIME type is taken from the metadata's Path, not from localFilePath.
                    string fileMimeType = this.GetMimeType(fileMetadata.Path);

                    LoggerManager.Logger.Debug("File MIME Type = " + fileMimeType);
                    LoggerManager.Logger.Debug("Updating file : " + fileMetadata.Name);

                    // Obtain the URL of the document that is to be updated
                    string parentLink = this.ResolveEntryUrl(fileMetadata, overwrite);

                    LoggerManager.Logger.Debug("Parent Link = " + parentLink);

                    // The version header can only be set through a GDataRequestFactory; any other
                    // factory ends the update with null and no retry.
                    GDataRequestFactory factory = ServiceHolder.Service.RequestFactory as GDataRequestFactory;
                    if(factory == null)
                    {
                        LoggerManager.Logger.Debug("Unexpected factory object. Cannot continue!");
                        return null;
                    }
                    // The header goes onto the service's shared request factory, so it applies to
                    // every request made through that service until it is removed. The inner
                    // finally removes it even when the update throws, so the next attempt or
                    // operation does not carry it.
                    string versionConstant = "If-Match: " + parentLink;
                    factory.CustomHeaders.Add(versionConstant);
                    try
                    {
                        LoggerManager.Logger.Debug("Building Entry to be sent...");
                        // Takes the character at index 1 of Path as a string. A Path shorter than
                        // two characters throws here, and that exception goes to ShouldRetry.
                        string docsUri = this.GetDocsDocumentType(fileMetadata.Path[1] + "").ToString();

                        // The current server entry is fetched by using Name as its URI. Its
                        // authors, categories, links and summary are copied onto the outgoing
                        // entry so that the update keeps them.
                        AtomEntry updatedEntry = ServiceHolder.Service.Get(fileMetadata.Name);
                        // The using block closes the local file stream after the upload, whether
                        // or not Update succeeds.
                        using (var fileToUpload = this.OpenReadOnlyFile(localFilePath))
                        {
                            SiteEntry atomEntry = new SiteEntry();
                            atomEntry.MediaSource = new MediaFileSource(fileToUpload, fileMetadata.Name, fileMimeType);
                            atomEntry.MetaDataEntry = this.ExtractParentAndTitle(new Uri(docsUri));
                            atomEntry.Link = parentLink;

                            foreach (AtomPerson author in updatedEntry.Authors)
                            {
                                atomEntry.Authors.Add(author);
                            }
                            foreach (AtomCategory category in updatedEntry.Categories)
                            {
                                atomEntry.Categories.Add(category);
                            }
                            foreach (AtomLink link in updatedEntry.Links)
                            {
                                atomEntry.Links.Add(link);
                            }
                            atomEntry.Summary = updatedEntry.Summary;
                            // The entry needs the service set before Update can send it.
                            atomEntry.Service = ServiceHolder.Service;

                            //SAVE NEW CONTENT!
                            AtomEntry newEntry = atomEntry.Update();
                            if (newEntry != null)
                            {
                                LoggerManager.Logger.Debug("Content Updated successfully.");
                            }
                            else
                            {
                                LoggerManager.Logger.Debug("Content Update Failed. New Entry is NULL!");
                            }

                            updatedFileMetadata = this.ParseFileMetadata(newEntry);
                            LoggerManager.Logger.Debug("Update End.");
                        }
                    }
                    finally
                    {
                        //remove ETag
                        factory.CustomHeaders.Remove(versionConstant);
                    }
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Debug("Issues when updating Sites Document : " + ex);
                    // An error whose text contains this spreadsheet upload message is never
                    // retried, because resending the same file type would fail the same way.
                    if (!ex.ToString().Contains("You can only upload files of specific types to Google spreadsheets"))
                    {
                        shouldRetry = ShouldRetry(ex, maxOfRetries);
                    }
                }

                // Same exit rule as the search loop: a retry only happens while the counter is
                // above zero.
                if (shouldRetry && maxOfRetries > 0)
                {
                    LoggerManager.Logger.Debug("Update Sites will be retried...");
                    this.Logout();
                    maxOfRetries--;
                }
                else
                {
                    break;
                }

            } while (true) ;
            LoggerManager.Logger.Debug("Exiting GoogleSitesServiceProvider.UpdateFile()...");
            return updatedFileMetadata;
        }

        /// <summary>
        /// A documentName with no extension takes the local file's extension. For example, "report"
        /// uploaded from "data.xlsx" becomes "report.xlsx", while "report.doc" is kept as it is.
        /// </summary>
        public override SolvaTraFileMetadata UploadFile(string fileName, string documentName, SolvaTraFolder folder, bool convert)
        {
            LoggerManager.Logger.Debug("Entering GoogleSitesServiceProvider.UploadFile()...");
            ArgChecker.AssertArgNotNullOrEmpty(fileName, "fileName");
            ArgChecker.AssertFileExists(fileName, "fileName");
            ArgChecker.AssertArgNotNull(folder, "folder");
            this.ResolveFolderKey(folder);
            // Set once before the loop and assigned only after CreateContentEntry returns, so it
            // stays null unless an attempt gets that far.
            SolvaTraFileMetadata newSolvaTraFileMetadata = null;
            LoggerManager.Logger.Debug("Uploading {0} as {1} into {2}", fileName, documentName, folder.Path);

            if (string.IsNullOrEmpty(Path.GetExtension(documentName)))
            {
                documentName = documentName + Path.GetExtension(fileName);
            }

            int maxOfRetries = MaxRetryCount;

            do
            {
                bool shouldRetry = false;
                // Unlike the other loops, this one logs no attempt count, but it still logs in on
                // every pass after any logout.
                this.Login(this.Credentials);

                try
                {
                    LoggerManager.Logger.Debug("Building the upload entry...");

                    FileInfo info = new FileInfo(fileName);

                    // FileInfo.Extension includes the dot, so Substring(1) drops it, turning
                    // "Data.XLSX" into "xlsx". A file with no extension makes Substring throw, and
                    // that exception is handed to ShouldRetry.
                    OfficeFileType fileType = GetTypeForExtension(info.Extension.Substring(1).ToLower());

                    // folder.Path is used as the URI of the parent entry that the new content is
                    // created under.
                    AtomEntry parentEntry = ServiceHolder.Service.Get(folder.Path);
                    AtomEntry entry = this.CreateContentEntry(
                        fileName,
                        fileType.ToString(),
                        parentEntry,
                        documentName, string.Empty);

                    newSolvaTraFileMetadata = this.ParseFileMetadata(entry);

                    LoggerManager.Logger.Debug("Successful UPLOAD of the document.");
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Debug("Issues when uploading Sites Document : " + ex);
                    shouldRetry = ShouldRetry(ex, maxOfRetries);
                }

                if (shouldRetry && maxOfRetries > 0)
                {
                    LoggerManager.Logger.Debug("Upload Sites will be retried...");
                    // Logging out here means the Login at the top of the next pass starts again
                    // after a logout.
                    this.Logout();
                    maxOfRetries--;
                }
                else
                {
                    break;
                }
            } while (true);

            LoggerManager.Logger.Debug("Exiting GoogleSitesServiceProvider.UploadFile()...");
            return newSolvaTraFileMetadata;
        }
    }
}
