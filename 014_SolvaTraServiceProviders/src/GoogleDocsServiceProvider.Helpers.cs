/*
 * Holds the fixed strings the Google Docs provider builds its Documents List requests from, the
 * data a save form adds to a save, and a constructor that sets up capabilities. The feed and query
 * addresses are plain strings, so callers add path or query parts to them as text. Two kinds of
 * folder come in from the same library namespace: the save data lives in its own namespace, while
 * the nested helper classes sit inside the provider.
 */
using System;
using NLog;
using SolvaTra.Common.Objects;

namespace GoogleDocsServiceProvider
{
    /// <summary>What the Google Docs save form adds to a save: who to share with, and whether to convert.</summary>
    public class GoogleDocsAdvancedSaveData
    {
        /// <summary>
        /// Null until the form sets it, not an empty array.
        /// </summary>
        public SolvaTraCollaborator[] Collaborators { get; set; }
        /// <summary>
        /// False unless the form sets it.
        /// </summary>
        public bool ConvertDocument { get; set; }
    }
}

namespace SolvaTra.ServiceProviders
{
    public partial class GoogleDocsServiceProvider
    {
        public GoogleDocsServiceProvider()
        {
            // Runs in the constructor, so capabilities are set up before any other member can be
            // called on the instance.
            InitializeCapabilities();
        }

        /// <summary>Addresses and headers of the Documents List feed queries.</summary>
        internal static class GoogleDocsQueryAttributes
        {
            public const string ApplicationName = "SolvaTra";
            /// <summary>Id of the root collection (the user's "My folders").</summary>
            public const string RootFolderQuery = "folder%3Aroot";
            public const string QueryResource = "https://docs.google.com/feeds/default/private/full";
            /// <summary>
            /// Already carries a query string, so any further parameter has to be joined with
            /// '&amp;' rather than '?'.
            /// </summary>
            public const string FolderFeeds = "https://docs.google.com/feeds/default/private/full/-/folder?showfolders=true";
            /// <summary>
            /// A complete header line, name and value together, not a query parameter.
            /// </summary>
            public const string AddExceptQueryParam = "GData-Version: 3.0";
        }

        /// <summary>MIME types and feed addresses of the Documents List kinds.</summary>
        internal static class GoogleDocsHelpers
        {
            public const string DOCUMENT_FEED_TYPE = "application/msword";
            public const string TEXT_FEED_TYPE = "text/plain";
            public const string SPREADSHEET_FEED_TYPE = "application/vnd.ms-excel";
            public const string PRESENTATION_FEED_TYPE = "application/vnd.ms-powerpoint";
            public const string PDF_FEED_TYPE = "application/pdf";
            public const string EXTERNAL_DOCUMENT = "application/octet-stream";
            public const string DOCUMENT_FEED_URI = "https://docs.google.com/feeds/default/private/full/document";
            /// <summary>
            /// Same address as DOCUMENT_FEED_URI, so text files are sent to the document feed.
            /// </summary>
            public const string TEXT_FEED_URI = "https://docs.google.com/feeds/default/private/full/document";
            public const string SPREADSHEET_FEED_URI = "https://docs.google.com/feeds/default/private/full/spreadsheet";
            public const string PRESENTATION_FEED_URI = "https://docs.google.com/feeds/default/private/full/presentation";
            public const string PDF_FEED_URI = "https://docs.google.com/feeds/default/private/full/pdf";
            public const string FOLDER_FEED_URI = "https://docs.google.com/feeds/default/private/full/folder";
        }

        internal static class GoogleHelper
        {
            /// <summary>
            /// Static, so every provider instance shares this one logger; the Docs accessors return
            /// it from GetLogger.
            /// </summary>
            public static readonly Logger log = LogManager.GetLogger("SolvaTra.ServiceProviders.GoogleHelper");
            /// <summary>
            /// Same address as GoogleDocsQueryAttributes.QueryResource.
            /// </summary>
            public const string ResourceDocumentQuery = "https://docs.google.com/feeds/default/private/full";
        }
    }
}
