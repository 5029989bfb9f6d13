/*
 * Helpers for syncing with a Google Documents account: they turn request failures into readable
 * ApplicationExceptions, keep a per-user record of the last day the account was checked, and look
 * up remote files by title. FindFileByTitle sends every failure through HandleSyncException, which
 * always throws. RefreshSyncState reads and rewrites one setting shared by all users, and
 * GetUniqueFileName compares local metadata with the remote copy's.
 */
using System;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common;
using SolvaTra.Common.Objects;
using Google.GData.Client;
using Google.Documents;
using Google.GData.Documents;
using System.Xml;
using Google.GData.Extensions;
using Google.GData.AccessControl;
using SolvaTra.Common.Config;

namespace SolvaTra.ServiceProviders
{
    public partial class GoogleDocsServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// Handles all exceptions that can occur while sending a request using a Request object.
        /// </summary>
        /// <param name="ex">GDataRequestException</param>        
        private static void HandleSyncException(Exception ex)
        {
            // Always ends by throwing. The checks run in a fixed order, so an exception matching
            // several rules gets the first matching message. Type checks compare exact types, so
            // subclasses fall through to the status-code text matches.
            GoogleHelper.log.Debug("Handling sync exception");
            GoogleHelper.log.Debug("Exception: " + ex);

            // ToString includes the message, inner exceptions and stack trace, so a status code
            // such as "(404)" is matched anywhere in that text.
            string sException = ex.ToString();
            Type exType = ex.GetType();

            if (exType == typeof(InvalidCredentialsException) || exType == typeof(AccountDeletedException)
                || exType == typeof(AccountDisabledException) || exType == typeof(AuthenticationException)
                || sException.Contains("(401)"))
            {
                GoogleHelper.log.Debug("Google.GData.Client.InvalidCredentialsException");
                throw new ApplicationException("Invalid Credentials" + Environment.NewLine + "Have you entered your email and password?", ex);
            }

            if (exType == typeof(ServiceUnavailableException))
            {
                GoogleHelper.log.Debug("Google.GData.Client.ServiceUnavailableException");
                throw new ApplicationException("Google is unavaialble at the moment", ex);
            }

            if (exType == typeof(GDataForbiddenException) || sException.Contains("(403)"))
            {
                GoogleHelper.log.Debug("Google.GData.Client.GDataForbiddenException");
                throw new ApplicationException("Could not delete remote file - Have you entered your email and password?", ex);
            }

            if (sException.Contains("(500)") || sException.Contains("(502)"))
            {
                // Only reached when the text also contains "(500)" or "(502)"; a lone "(503)"
                // skips this branch.
                if (sException.Contains("(503)"))
                {
                    GoogleHelper.log.Debug("Service temporarily unavailable");
                    throw new ApplicationException("Google down?", ex);
                }

                GoogleHelper.log.Debug("Server error");
                throw new ApplicationException("Google Request Failed", ex);
            }

            if (sException.Contains("(404)"))
            {
                GoogleHelper.log.Debug("Remote file not found");
                throw new ApplicationException("Remote file could not be found", ex);
            }

            if (exType == typeof(GDataRequestException))
            {
                GoogleHelper.log.Debug("Google.GData.Client.GDataRequestException");
                throw new ApplicationException("Could not complete operation on remote file- Is it open in another editor maybe?", ex);
            }

            if (sException.Contains("(409)"))
            {
                GoogleHelper.log.Debug("Remote file conflict");
                throw new ApplicationException("Remote file was changed by someone else", ex);
            }

            if (sException.Contains("timed out"))
            {
                GoogleHelper.log.Debug("Request timed out");
                throw new ApplicationException("The request to Google timed out", ex);
            }

            // Anything not matched above is rethrown as the original exception object.
            throw ex;
        }

        private void RefreshSyncState()
        {
            bool bUpdate = false;

            GoogleHelper.log.Debug("Checking stored auth token date");

            try
            {
                // The setting holds entries of the form "user@@date" separated by "||", e.g.
                // "ann@@3/1/2020||bob@@3/2/2020".
                string gauth_token = ConfigManager.GetSetting(ConfigManager.SettingName.GoogleHelperAuthToken);

                string[] gauth_tokens = gauth_token.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

                string sDate = string.Empty;
                bool bFound = false;
                int i;

                // When a match breaks the loop, i keeps that entry's index for the rewrite below.
                // An entry without "@@" makes Substring throw, and the catch below only logs it.
                for (i = 0; i < gauth_tokens.Length; i++)
                {
                    string sUsername = gauth_tokens[i].Substring(0, gauth_tokens[i].IndexOf("@@"));

                    if (string.Compare(sUsername, credentials.UserName) == 0)
                    {
                        sDate = gauth_tokens[i].Substring(gauth_tokens[i].IndexOf("@@") + 2, gauth_tokens[i].Length - gauth_tokens[i].IndexOf("@@") - 2);
                        bFound = true;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(sDate))
                {
                    bUpdate = true;
                }
                else
                {
                    // Both dates are reduced to their date part through ToShortDateString, so
                    // times are ignored and an entry is stale only if its day is before today.
                    DateTime dScript = DateTime.Parse(sDate);
                    dScript = DateTime.Parse(dScript.ToShortDateString());
                    DateTime dToday = DateTime.Parse(DateTime.Now.ToShortDateString());

                    if (dScript.CompareTo(dToday) == -1)
                        bUpdate = true;
                }

                if (bUpdate)
                {
                    string sOutTokens = string.Empty;

                    // A known user is updated in place. A new user is put first, followed by all
                    // existing entries.
                    if (bFound)
                        gauth_tokens[i] = credentials.UserName + "@@" + DateTime.Now.ToShortDateString();
                    else
                        sOutTokens = credentials.UserName + "@@" + DateTime.Now.ToShortDateString();

                    // When the user was found, sOutTokens starts empty, so the result begins with
                    // "||". Splitting with RemoveEmptyEntries drops that empty piece on the next
                    // read.
                    for (int j = 0; j < gauth_tokens.Length; j++)
                    {
                        sOutTokens = sOutTokens + "||" + gauth_tokens[j];
                    }

                    ConfigManager.SetSetting(ConfigManager.SettingName.GoogleHelperAuthToken, sOutTokens);
                }
            }
            catch (Exception e)
            {
                // Any failure while reading, parsing or writing the setting is only logged, so a
                // malformed setting never stops the caller.
                GoogleHelper.log.Debug("caught exception refreshing auth token date: " + e.Message);
            }

            GoogleHelper.log.Debug("finished checking auth token date");
        }

        /// <summary>
        /// Finds the remote file with the given title; of all matches the most recently
        /// modified one is taken. The query is retried a few times while nothing is found.
        /// </summary>
        /// <param name="remote">title or path of the remote file</param>
        /// <returns>metadata of the remote file</returns>
        private SolvaTraFileMetadata FindFileByTitle(string remote)
        {
            SolvaTraFileMetadata result;

            GoogleHelper.log.Debug("Looking up remote file");
            GoogleHelper.log.Debug("Trying to find file by name: " + remote);

            result = null;

            try
            {
                // Allows at most six queries: count is decremented before each one, and the loop
                // stops once it reaches zero.
                int count = 6;

                // Only the part after the last '/' is used as the title. It is escaped for the
                // query string, with spaces as '+'.
                remote = remote.Substring(remote.LastIndexOf("/") + 1);
                // "docs/My File.txt" becomes the title "My+File.txt".
                remote = Uri.EscapeDataString(remote).Replace("%20", "+");

                // The query matches the exact title and also returns folders and deleted entries.
                FeedQuery dlq = new FeedQuery(GoogleHelper.ResourceDocumentQuery + "/allcollections?title=" + remote + "&title-exact=true&showfolders=true&showdeleted=true");

                result = new SolvaTraFileMetadata(this);

                while (true)
                {
                    count--;

                    AtomFeed df = documentsRequest.Service.Query(dlq);

                    // 1 January 2000 marks "nothing chosen yet". An entry replaces it only if it
                    // is strictly later, so entries dated on or before that day are never chosen.
                    // On equal times the first entry is kept.
                    result.LastModified = new DateTime(2000, 1, 1);

                    GoogleHelper.log.Debug("Entries found: " + df.Entries.Count);

                    for (int i = 0; i < df.Entries.Count; i++)
                    {
                        SolvaTraFileMetadata entry = ReadAtomEntry(df.Entries[i]);

                        if (entry.LastModified.CompareTo(result.LastModified) > 0)
                            result = entry;
                    }

                    // If no entry was chosen after the last try, the caller gets metadata whose
                    // LastModified is still in the year 2000, not null.
                    if (result.LastModified.Year != 2000 || count <= 0)
                        break;
                }
            }
            catch (Exception e)
            {
                GoogleHelper.log.Debug("Unable to retreive remote secure file: " + e.Message);
                // This call always throws, so the return below runs only after a lookup that did
                // not fail.
                HandleSyncException(e);
            }

            GoogleHelper.log.Debug("Finished looking up remote file");
            return result;
        }

        private string GetUniqueFileName(SolvaTraFileMetadata file, bool isNewFile)
        {
            // A new file always gets the suffix " (1)" without contacting the server.
            if (isNewFile)
                return " (1)";

            // For an existing file, the remote copy is looked up by the local UniqueId. Its
            // timestamp is checked with HasConflict before the suffix " (2)" is returned.
            SolvaTraFileMetadata remoteFile = GetFileMetadataByPath(file.UniqueId);

            if (HasConflict(file.LastModified, remoteFile.LastModified))
            {
                GoogleHelper.log.Debug(string.Format("Conflict: local {0}, remote {1}", file.LastModified, remoteFile.LastModified));
                throw new ApplicationException("Conflict");
            }

            return " (2)";
        }
    }
}
