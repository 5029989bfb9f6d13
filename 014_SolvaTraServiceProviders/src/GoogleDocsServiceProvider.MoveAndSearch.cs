/*
 * Moves a file between Google Docs folders and searches the document list through the GData feed
 * service held in documentsRequest. MoveFile and Search share one pattern: each attempt calls
 * Login(credentials), runs the request, and on an exception whose text mentions a conflict, an
 * authorization failure or too many query parameters, calls Logout and tries again. Other failures
 * go to HandleException or HandleSyncException. A move is two requests: a delete from the source
 * folder's contents feed, then an insert of an id-only entry into the target folder's contents
 * feed. Either step is skipped when its folder is the root.
 */
using Google.Documents;
using System;
using System.Collections.Generic;
using System.IO;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using Google.GData.Documents;
using Google.GData.Client;
using Google.GData.AccessControl;
using SolvaTra.CredentialManagement;
using SolvaTra.Common;

namespace SolvaTra.ServiceProviders
{
    public partial class GoogleDocsServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// Clears the login flag and drops the request object, so the next Login(credentials)
        /// starts from a logged-out state. The retry loops below call it before every retry.
        /// </summary>
        public void Logout()
        {
            LoggerManager.Logger.Debug("Google Docs attempt to logout.");

            isLoggedIn = false;
            documentsRequest = null;
            GC.Collect();

            LoggerManager.Logger.Debug("Google Docs logged out.");
        }

        /// <summary>
        /// sourceFolder may be null, in which case no delete is sent. fileMetadata and targetFolder
        /// must not be null.
        /// </summary>
        public override void MoveFile(SolvaTraFileMetadata fileMetadata, SolvaTraFolder sourceFolder, SolvaTraFolder targetFolder)
        {
            AssertArgNotNull(fileMetadata, "fileMetadata");
            AssertArgNotNull(targetFolder, "targetFolder");

            LoggerManager.Logger.Debug("Google Docs attempt to move file.");

            // attempt counts down from MaxRetryCount and drops by one per retry, so there are at
            // most MaxRetryCount + 1 tries. For example, with 3 the tries run at 3, 2, 1 and 0. An
            // error on the try at 0 goes to HandleException.
            int attempt = MaxRetryCount;
            while (true)
            {
                bool restart = false;
                LoggerManager.Logger.Debug("Attempt #" + attempt);

                // An empty or whitespace-only id throws a message-less ArgumentException that the
                // catch below does not cover, because this check sits outside the try. A null id
                // fails earlier, in Trim.
                if (fileMetadata.UniqueId.Trim().Length == 0)
                {
                    throw new ArgumentException();
                }

                LoggerManager.Logger.Debug("Google Docs attempt to move file: " + fileMetadata.UniqueId + " Target Folder: " + targetFolder.UniqueId);

                if (sourceFolder != null)
                {
                    LoggerManager.Logger.Debug("Source Folder: {0}", sourceFolder.UniqueId);
                }

                Login(credentials);

                Stream stream = null;
                try
                {
                    // These defaults apply to any file type other than Word, Excel or PowerPoint.
                    // In the shown code the title value is only logged. The category value feeds
                    // both the kind name and the kind category of the inserted entry.
                    String shared_file_title = "application/zip";
                    String shared_file_category = "http://schemas.google.com/docs/2007#file";

                    switch (GetMetadataFileType(fileMetadata))
                    {
                        case OfficeFileType.Word:
                            shared_file_title = "application/msword";
                            shared_file_category = "http://schemas.google.com/docs/2007#document";
                            break;
                        case OfficeFileType.Excel:
                            shared_file_title = "application/vnd.ms-excel";
                            shared_file_category = "http://schemas.google.com/docs/2007#spreadsheet";
                            break;
                        case OfficeFileType.PowerPoint:
                            shared_file_title = "application/vnd.ms-powerpoint";
                            shared_file_category = "http://schemas.google.com/docs/2007#presentation";
                            break;
                    }

                    string extension;
                    string filename;
                    SplitUrl(fileMetadata.UniqueId, out extension, out filename);

                    LoggerManager.Logger.Debug("Moving file: " + shared_file_title);
                    LoggerManager.Logger.Debug("Moving file: " + shared_file_category);
                    String shared_file_kind = shared_file_category.Substring(shared_file_category.LastIndexOf('#') + 1);

                    //make sure that root is not source.
                    if (sourceFolder != null && !String.IsNullOrEmpty(sourceFolder.UniqueId) && sourceFolder.UniqueId != GoogleDocsQueryAttributes.RootFolderQuery)
                    {
                        string sourceFolderExtension;

                        string sourceFolderFilename;
                        SplitUrl(sourceFolder.UniqueId, out sourceFolderExtension, out sourceFolderFilename);

                        // The resulting URI has the form
                        // .../folder%3A{source}/contents/{kind}%3A{id}. The id part is the value
                        // SplitUrl returned in extension, not filename.
                        String sourceFolderDocumentUri = String.Format("https://docs.google.com/feeds/default/private/full/folder%3A{0}/contents", sourceFolderFilename.Trim()) + "/" +
                                                   shared_file_kind + "%3A" + extension.Trim();

                        Uri sourceFolderUploadUri = new Uri(sourceFolderDocumentUri);

                        GDataRequestFactory factory = documentsRequest.Service.RequestFactory as GDataRequestFactory;
                        if (factory == null)
                        {
                            LoggerManager.Logger.Debug("Factory = Null?");
                            // Without a GDataRequestFactory the method returns at once. Nothing is
                            // deleted or inserted, and no retry follows.
                            return;
                        }

                        // "If-Match: *" makes the HTTP delete unconditional, whatever the entry's
                        // current ETag. The header goes on the shared factory, so the finally
                        // block removes it again and later requests on the same service do not
                        // carry it.
                        factory.CustomHeaders.Add("If-Match: *");
                        try
                        {
                            LoggerManager.Logger.Debug("Attempting to Delete:");
                            documentsRequest.Service.Delete(sourceFolderUploadUri);
                            LoggerManager.Logger.Debug("Done Deleting.");
                        }
                        finally
                        {
                            factory.CustomHeaders.Remove("If-Match: *");
                        }
                    }

                    // Skips the insert when the target is the root folder, as the delete step does
                    // for the source.
                    if (targetFolder.UniqueId != null && targetFolder.UniqueId != GoogleDocsQueryAttributes.RootFolderQuery)
                    {
                        LoggerManager.Logger.Debug("Moving File2");
                        // Logs in again before the insert, as a separate step after the delete.
                        Login(credentials);
                        string targetFolderExtension;

                        string targetFolderFilename;
                        SplitUrl(targetFolder.UniqueId, out targetFolderExtension, out targetFolderFilename);

                        String documentUri = String.Format("https://docs.google.com/feeds/default/private/full/folder%3A{0}/contents", targetFolderFilename);

                        Uri targetFolderUri = new Uri(documentUri);

                        AtomCategory kindCategory = new AtomCategory(shared_file_category, new AtomUri("http://schemas.google.com/g/2005#kind"));

                        AtomEntry entry = new AtomEntry();
                        // For a spreadsheet the id is ".../private/full/spreadsheet%3A" followed
                        // by the filename part of the file's id.
                        entry.Id = new AtomId("https://docs.google.com/feeds/default/private/full/" + shared_file_kind + "%3A" + filename);

                        entry.Categories.Add(kindCategory);

                        LoggerManager.Logger.Debug("Attempting to Insert:");
                        stream = documentsRequest.Service.EntrySend(targetFolderUri, entry, GDataRequestType.Insert);
                        LoggerManager.Logger.Debug("Done Moving");
                        stream.Close();
                        LoggerManager.Logger.Debug("Move completed.");
                    }
                }
                catch (Exception e)
                {
                    LoggerManager.Logger.Debug("Exception has occured: " + e);
                    // The match runs on e.ToString(), so it also sees the exception type, inner
                    // exceptions and stack trace text. When attempt is 0 the error is never
                    // retried, whatever it says.
                    if (attempt != 0 && (e.ToString().Contains("Conflict") || e.ToString().Contains("Unauthorized") || e.ToString().Contains("Occurs when too many query parameters are specified"))) //if conflict, wait for the resource to be available.
                    {
                        restart = true;
                    }
                    else
                    {
                        HandleException(e);
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
                // restart is only set while attempt is non-zero. Logging out here forces a fresh
                // Login at the top of the next pass.
                if (restart && attempt > 0)
                {
                    LoggerManager.Logger.Debug("Restart");
                    Logout();

                    attempt--;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty query, or when the service returns no feed. Otherwise
        /// it returns one metadata item per feed entry, in feed order.
        /// </summary>
        public override List<SolvaTraFileMetadata> Search(string query)
        {
            LoggerManager.Logger.Debug("GoogleDocsProvider: Searching...");
            LoggerManager.Logger.Debug("GoogleDocsProvider: " + query);

            // Returns before any login, so no request is made.
            if (String.IsNullOrEmpty(query))
            {
                return null;
            }

            List<SolvaTraFileMetadata> solvaTraFiles = null;

            // Uses the same countdown and retry rule as MoveFile.
            int attempt = MaxRetryCount;
            while (true)
            {
                bool restart = false;
                LoggerManager.Logger.Debug("Attempt #" + attempt);

                Login(credentials);

                // Reset on each pass, so a retry does not return entries gathered by an earlier
                // failed try.
                solvaTraFiles = null;

                try
                {

                    LoggerManager.Logger.Debug("Google Docs attempt to find file");
                    // In the '?' case the query text is appended without escaping.
                    String q = "https://docs.google.com/feeds/default/private/full?q=" + query;

                    // A query starting with '?' after trimming is sent without ordering; any other
                    // query is ordered by last modification. A query of only whitespace passes the
                    // null-or-empty check above but throws IndexOutOfRangeException here, which is
                    // then treated as a non-retryable error. The search term of an ordered query
                    // is escaped for the query string.
                    if (query.Trim()[0] != '?')
                    {
                        // For example, "report 2" becomes
                        // "...?q=report%202&orderby=lastLastModified".
                        q = "https://docs.google.com/feeds/default/private/full?q=" + Uri.EscapeDataString(query) + "&orderby=lastLastModified";
                    }

                    FeedQuery queryTag = new FeedQuery(q);

                    LoggerManager.Logger.Debug("GoogleDocsProvider: Query URI: " + queryTag.Uri.AbsoluteUri);

                    var atomFeed = documentsRequest.Service.Query(queryTag);

                    if (atomFeed != null)
                    {
                        LoggerManager.Logger.Debug("GoogleDocsProvider: Query finshied.");
                    }
                    else
                    {
                        LoggerManager.Logger.Debug("GoogleDocsProvider: Query returned null?");
                        // Leaves the method from inside the loop, returning null with no retry.
                        return null;
                    }


                    solvaTraFiles = new List<SolvaTraFileMetadata>();

                    for (int i = 0; i < atomFeed.Entries.Count; i++)
                    {
                        AtomEntry entry = atomFeed.Entries[i];

                        // DocumentEntry items go through ReadDocumentEntry. Any other entry goes
                        // through the more general ReadAtomEntry, so no entry is skipped.
                        if (entry is DocumentEntry)
                        {
                            solvaTraFiles.Add(ReadDocumentEntry((DocumentEntry)entry));
                        }
                        else
                        {
                            solvaTraFiles.Add(ReadAtomEntry(entry));
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggerManager.Logger.Debug("E: " + e);
                    if (attempt != 0 && (e.ToString().Contains("Conflict") || e.ToString().Contains("Unauthorized") || e.ToString().Contains("Occurs when too many query parameters are specified"))) //if conflict, wait for the resource to be available.
                    {
                        restart = true;
                    }
                    else
                    {
                        // Failures that are not retried go to HandleSyncException; if it returns,
                        // solvaTraFiles may be null or partly filled.
                        HandleSyncException(e);
                    }
                }
                // Mirrors the MoveFile loop: log out, count down, and query again.
                if (restart && attempt > 0)
                {
                    LoggerManager.Logger.Debug("Restart!");
                    Logout();
                    attempt--;
                }
                else
                {
                    break;
                }
            }

            LoggerManager.Logger.Debug("GoogleDocsProvider: Deep sleep.");

            // An empty list means the query ran and matched nothing. Null means no feed came back
            // or the query was empty.
            return solvaTraFiles;
        }
    }
}
