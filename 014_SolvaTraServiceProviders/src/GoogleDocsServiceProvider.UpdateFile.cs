/*
 * Uploads a local file over an existing Google Docs entry and returns the server's refreshed
 * metadata, retrying after a fresh login when a failure looks like a lost session or a broken
 * connection. Each attempt logs in, refuses a stale local version, picks the feed type and URI
 * from the file's type, and for spreadsheets and presentations checks the current user's
 * permission. It then sends the update with a temporary Slug header on the service's request
 * factory. A 401 or 403 response leads to re-reading the file's metadata instead of failing, and
 * other errors go to HandleException.
 */
using System;
using System.IO;
using Google.GData.Client;
using Google.GData.Documents;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Exceptions;

namespace SolvaTra.ServiceProviders
{
    /// <summary>
    /// Wrapper around Google Docs SDK
    /// </summary>
    public partial class GoogleDocsServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// Updates an existing Google Docs file on the server.
        /// </summary>
        /// <param name="fileMetadata">File metadata to update</param>
        /// <param name="localFilePath">Local path of file to upload</param>
        /// <returns>Updated file metadata</returns>
        public override SolvaTraFileMetadata UpdateFile(SolvaTraFileMetadata fileMetadata, string localFilePath, bool overwrite)
        {
            WriteDebug(GetLogger(), "GoogleDocsServiceProvider.UpdateFile");
            AssertArgNotNull(fileMetadata, "fileMetadata");
            AssertFileExists(localFilePath, "localFilePath");

            // Decremented only after a retryable failure, so the loop makes up to MaxRetryCount +
            // 1 attempts; with MaxRetryCount = 2 the counts seen are 2, 1 and 0, and a failure at
            // 0 is no longer treated as retryable.
            int numberOfTries = MaxRetryCount;

            // A flag that marks if the update should be retried after a new login
            bool allowOverwrite;

            SolvaTraFileMetadata updatedMetadata;

            while (true)
            {
                // Reset on every pass so that only a retryable failure in this attempt keeps the
                // loop going.
                allowOverwrite = false;
                WriteDebug(GetLogger(), "Tries left: " + numberOfTries);
                // Cleared so that an attempt whose error is handled without throwing does not
                // return metadata from an earlier pass.
                updatedMetadata = null;
                // A login runs on every pass because each retry is preceded by the Logout at the
                // end of the loop.
                Login(credentials);
                LogDebugWithThreeValues(GetLogger(), "Updating file {0} from {1}, overwrite: {2}", GetMetadataUniqueId(fileMetadata), localFilePath, overwrite);

                try
                {
                    // When the "Version" attribute is present and false in a writable session, the
                    // update is refused; this exception lands in the catch below and, not matching
                    // any status text there, reaches HandleException.
                    if (HashtableContainsKey(GetMetadataAttributes(fileMetadata), "Version") && !(bool)GetHashtableValue(GetMetadataAttributes(fileMetadata), "Version") && !IsReadOnlySession)
                    {
                        throw new SolvaTraFileUpdateException("A better version of the file was found on the server" +
                            Environment.NewLine + Environment.NewLine +
                            "A backup of your version was created");
                    }

                        string documentId, resourceId;
                        // Only documentId is used afterwards, appended to the feed URI.
                        SplitUrl(GetMetadataUniqueId(fileMetadata), out documentId, out resourceId);

                        string docFeedType = null;
                        string docUriString = string.Empty;
                        // Any file type without a case leaves docFeedType null, which is rejected
                        // just after the switch.
                        switch (GetMetadataFileType(fileMetadata))
                        {
                            case OfficeFileType.Doc:
                                docFeedType = GoogleDocsHelpers.DOCUMENT_FEED_TYPE;
                                docUriString = GoogleDocsHelpers.DOCUMENT_FEED_URI;
                                break;
                            case OfficeFileType.Text:
                                docFeedType = GoogleDocsHelpers.TEXT_FEED_TYPE;
                                docUriString = GoogleDocsHelpers.TEXT_FEED_URI;
                                break;
                            case (OfficeFileType.XLS):
                                docFeedType = GoogleDocsHelpers.SPREADSHEET_FEED_TYPE;
                                docUriString = GoogleDocsHelpers.SPREADSHEET_FEED_URI;

                                // Looks for the collaborator whose first email address equals the
                                // login user name; only the first match is checked, and a Read
                                // permission stops the update with a forbidden error.
                                var docCollaborators = GetFileCollaborators(fileMetadata);
                                foreach (var collaborator in docCollaborators)
                                {
                                    if (string.Equals(GetEmailAddress(GetCollaboratorContact(collaborator).Emails[0]), credentials.UserName))
                                    {
                                        // Permission is Read only - throw 403 for a message on unauthorized permission
                                        if (GetCollaboratorPermissions(collaborator) == SolvaTraPremissions.Read)
                                            throw new GDataForbiddenException(null, null);
                                        break;
                                    }
                                }
                                break;
                            case (OfficeFileType.PPT):
                                docFeedType = GoogleDocsHelpers.PRESENTATION_FEED_TYPE;
                                docUriString = GoogleDocsHelpers.PRESENTATION_FEED_URI;

                                // Same permission check as for spreadsheets.
                                var docCollaborators1 = GetFileCollaborators(fileMetadata);
                                foreach (var collaborator in docCollaborators1)
                                {
                                    if (string.Equals(GetEmailAddress(GetCollaboratorContact(collaborator).Emails[0]), credentials.UserName))
                                    {
                                        // Permission is Read only - throw 403 for a message on unauthorized permission
                                        if (GetCollaboratorPermissions(collaborator) == SolvaTraPremissions.Read)
                                            throw new GDataForbiddenException(null, null);
                                        break;
                                    }
                                }
                                break;
                            case (OfficeFileType.PDF):
                                docFeedType = GoogleDocsHelpers.PDF_FEED_TYPE;
                                docUriString = GoogleDocsHelpers.PDF_FEED_URI;
                                break;
                            case (OfficeFileType.Folder):
                                // Folders pass only in a read-only session; in a writable one they
                                // fail with InvalidOperationException.
                                if (!IsReadOnlySession)
                                    throw new InvalidOperationException("ServiceProviderInvalidFileFormat");
                                docFeedType = GoogleDocsHelpers.EXTERNAL_DOCUMENT;
                                docUriString = GoogleDocsHelpers.FOLDER_FEED_URI;
                                break;

                        }

                        WriteDebug(GetLogger(), "File type : " + docFeedType);
                        if (docFeedType == null)
                        {
                            throw new ArgumentException();
                        }

                        // "%3A" is the URL-encoded colon, so the target is the feed URI, a colon,
                        // then the document id.
                        docUriString = docUriString + "%3A" + documentId;
                        Uri uri = new Uri(docUriString);
                        WriteDebug(GetLogger(), "Uri: " + docUriString);

                        // The name built here, depending on overwrite, becomes the value of the
                        // Slug header.
                        string headers = GetUniqueFileName(fileMetadata, overwrite);
                        WriteDebug(GetLogger(), "Headers: " + headers);

                        var factory = documentsRequest.Service.RequestFactory as GDataRequestFactory;

                        if (factory == null)
                        {
                            WriteDebug(GetLogger(), "factory is null");
                            // Leaves without retrying or logging out when the request factory is
                            // not a GDataRequestFactory.
                            return null;
                        }

                        var slug = "Slug: " + headers;
                        // The header is added to the factory itself, so it is removed in the
                        // finally below by the same string to keep it out of later requests.
                        factory.CustomHeaders.Add(slug);

                        try
                        {
                        using (var fs = File.OpenRead(localFilePath))
                        {
                            WriteDebug(GetLogger(), "After factory.CustomHeaders - localFilePath");

                            // The file stream is sent to the target URI with the feed type and the
                            // file's name.
                            AtomEntry entry = documentsRequest.Service.Update(uri, fs, docFeedType, GetMetadataName(fileMetadata));

                            // Whether the server returned an entry
                            if (entry != null)
                            {
                                WriteDebug(GetLogger(), "retEntry is not null");
                            }
                            else
                            {
                                WriteDebug(GetLogger(), "retEntry is null");
                            }

                            // A null entry casts to null and is still passed on to
                            // ReadDocumentEntry.
                            DocumentEntry retEntry = (DocumentEntry)entry;
                            updatedMetadata = ReadDocumentEntry(retEntry);
                            WriteDebug(GetLogger(), "File updated");
                        }
                        }
                        finally
                        {
                            factory.CustomHeaders.Remove(slug);
                        }
                }
                catch (Exception ex)
                {
                    WriteDebug(GetLogger(), "Exception Message : " + ex);

                    // Errors are classified by searching the exception text, not by exception
                    // type.
                    if (ex.ToString().Contains("401 (Unauthorized)") || ex.ToString().Contains("403 (Forbidden)"))
                    {
                        WriteDebug(GetLogger(), "Unauthorized||Forbidden");
                        // On 401 or 403 the current server metadata is returned instead;
                        // allowOverwrite stays false, so the loop ends without another attempt.
                        updatedMetadata = GetFileMetadataByPath(this, GetMetadataUniqueId(fileMetadata));
                        WriteDebug(GetLogger(), "File now has full premissions");
                    }
                        // Invalid session - worth a retry
                    else if (numberOfTries != 0 && (ex.ToString().Contains("Invalid Session") || ex.ToString().Contains("Unable to Authenticate") || ex.ToString().Contains("Unable to write data to the transport connection")))
                    {
                        // Retryable only while tries remain; the loop then logs out and tries
                        // again.
                        allowOverwrite = true;
                    }
                    else
                    {
                        HandleException(ex);
                    }
                }

                // Ends after success, after a handled error, or once no tries are left.
                if (!allowOverwrite || numberOfTries <= 0)
                {
                    break;
                }

                WriteDebug(GetLogger(), "Logout");
                // Logging out before the next pass means that pass's Login starts a new session.
                Logout();
                numberOfTries--;
            }

            WriteDebug(GetLogger(), "GoogleDocsServiceProvider.UpdateFile done");
            // Null when the last attempt's error was passed to HandleException and that call
            // returned rather than threw.
            return updatedMetadata;
        }
    }
}
