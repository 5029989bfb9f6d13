/*
 * Collects every document entry that matches a Google Documents list query. It follows the feed's
 * NextChunk paging links until none remain or fetching a page fails, then returns the gathered
 * entries as one array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Google.Documents;
using Google.GData.Documents;
using SolvaTra.Common.Log;

namespace Solvatra.Providers.ServiceProviders.Google.GoogleDocs
{
    public static class GoogleDocsCommon
    {
        public const string ProviderName = "GoogleDocs";

        /// <summary>
        /// Gets item by the query sent.
        /// </summary>
        /// <param name="query">Query to send to Google</param>
        /// <param name="service">Service to use</param>
        /// <returns>Array of data entries</returns>
        public static DocumentEntry[] GetByQuery(DocumentsListQuery query, DocumentsRequest service)
        {
            var l = new List<DocumentEntry>();
            // If the first query returns a null feed or no entries, the method returns an empty
            // array. Exceptions from this first query are not caught.
            var feed = service.Service.Query(query);
            if (feed != null && feed.Entries != null)
            {
                l.AddRange(feed.Entries.Cast<DocumentEntry>());

                // Each page's NextChunk URI is wrapped in a new query. The loop ends when a page
                // has no NextChunk.
                while (feed.NextChunk != null)
                {
                    try
                    {
                        LoggerManager.Logger.Info("Fetching next chunk of data from Google from the URI", feed.NextChunk);
                        feed = service.Service.Query(new DocumentsListQuery(feed.NextChunk));
                        l.AddRange(feed.Entries.Cast<DocumentEntry>());
                    }
                    catch (Exception exc)
                    {
                        // After a later page fails, the method logs the error and stops. The
                        // caller gets the entries collected so far, with no sign that the result
                        // is partial.
                        LoggerManager.Logger.Error(
                            "Google Docs feed query returned URI of next chunk, but fetching more data failed. Might be a known issue, Will return only collected items", exc);
                        break;
                    }
                }
            }
            return l.ToArray();
        }

    }
}
