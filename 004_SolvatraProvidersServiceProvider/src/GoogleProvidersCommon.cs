/*
 * Runs Google Data feed queries and gathers every page of results. The generic GetByQuery runs the
 * query, then follows each feed's NextChunk link and appends its entries until no link remains. A
 * failure on a later page is logged and ends paging, keeping the entries gathered so far; a
 * failure on the first query propagates. The DocumentsListQuery overload hands off to
 * GoogleDocsCommon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Documents;
using Google.GData.Client;
using Google.GData.Documents;
using Solvatra.Providers.ServiceProviders.Google.GoogleDocs;

namespace Solvatra.Providers.ServiceProviders.Google.Common
{
    public static class GoogleProvidersCommon
    {
        /// <summary>Id of the Docs list's root collection ("folder:root").</summary>
        public const string RootFolderId = "root";

        /// <summary>The contents feed of the Docs list's root collection.</summary>
        public const string FolderBaseUri = "https://docs.google.com/feeds/default/private/full/folder%3Aroot/contents";

        public static DocumentEntry[] GetByQuery(DocumentsListQuery query, DocumentsRequest service)
        {
            return GoogleDocsCommon.GetByQuery(query, service);
        }

        public static AtomEntry[] GetByQuery<T>(FeedQuery query, FeedRequest<T> service)
            where T : Service
        {
            var entries = new List<AtomEntry>();
            AtomFeed feed;

            var serv = service.Service;
            feed = serv.Query(query);

            // A null first feed, or one with no entry list, gives an empty array.
            if (feed != null && feed.Entries != null)
            {
                entries.AddRange(feed.Entries.Cast<AtomEntry>());

                while (feed.NextChunk != null)
                {
                    try
                    {
                        SolvaTra.Common.Log.LoggerManager.Logger.Info("GetByQuery.next", feed.NextChunk);
                        // Each further page is fetched with a new FeedQuery built from the
                        // previous feed's NextChunk URI.
                        feed = service.Service.Query(new FeedQuery(feed.NextChunk));
                        entries.AddRange(feed.Entries.Cast<AtomEntry>());
                    }
                    catch (Exception ex)
                    {
                        SolvaTra.Common.Log.LoggerManager.Logger.Error("GetByQuery ERROR", ex);
                        break;
                    }
                }
            }
            return entries.ToArray();
        }
    }
}
