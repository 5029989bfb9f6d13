/*
 * Uploads files as content entries to a Google Sites content feed, along with the helpers that
 * support that work. The helpers test exceptions for retriable errors, split user strings, read
 * resource ids from attribute tables and fix the provider's capability flags. ParseSiteUrl stores
 * SiteName and UserEmail on the instance, and BuildFeedUrl reads both, so it must run first.
 * CreateContentEntry posts a new entry to the URL that BuildFeedUrl returns. UpdateContentEntry
 * instead sends its entry to the file's unique id, and ResolveEntryUrl checks last-modified times
 * to choose between the new and existing cases.
 */
namespace SolvaTra.ServiceProviders
{
    using Google.GData.Client;
    using SolvaTra.Common.Objects;
    using System;
    using System.IO;
    using System.Net;

    public partial class GoogleSitesServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// Exception.ToString includes inner exceptions and the stack trace, so a match anywhere in
        /// them counts. The four table strings are tested in turn, and the first match returns
        /// true.
        /// </summary>
        private static bool IsRetriableError(Exception exception)
        {
            string text = exception.ToString();
            if (TextContains(text, StringTable.Messages.mk1X6cchw(30910)))
            {
                return true;
            }
            if (TextContains(text, StringTable.Messages.mk1X6cchw(30920)))
            {
                return true;
            }
            if (TextContains(text, StringTable.Messages.mk1X6cchw(30930)))
            {
                return true;
            }
            return TextContains(text, StringTable.Messages.mk1X6cchw(30940));
        }

        /// <summary>
        /// fullName is the part after the last match of one table string, or the whole value if
        /// there is none. shortName is fullName cut before the first match of a second table
        /// string. Both outputs are set on every path.
        /// </summary>
        private void SplitUserAndDomain(string value, out string fullName, out string shortName)
        {
            LogDebug(GetSitesLogger(), StringTable.Messages.mk1X6cchw(30950));
            // The length is taken after the TrimText transform, so a value that becomes empty there is
            // handled like null.
            if (value == null || TextLength(TrimText(value)) == 0)
            {
                fullName = string.Empty;
                shortName = string.Empty;
            }
            else
            {
                int index = LastIndexOfOrdinal(value, StringTable.Messages.mk1X6cchw(31066));
                if (index == -1)
                {
                    fullName = value;
                }
                else
                {
                    // This skips the one character at the match position and takes everything
                    // after it. For example, a value of length 10 with the match at 3 gives a
                    // substring from 4 of length 6.
                    fullName = (string)SubstringOf(value, index + 1, TextLength(value) - index - 1);
                }
                index = IndexOfOrdinal(fullName, StringTable.Messages.mk1X6cchw(31072));
                if (index == -1)
                {
                    shortName = fullName;
                }
                else
                {
                    shortName = (string)SubstringOf(fullName, 0, index);
                }
            }
            LogDebug(GetSitesLogger(), StringTable.Messages.mk1X6cchw(31078));
        }

        /// <summary>
        /// Returns null when the file is null or its attribute table lacks the key. Otherwise it
        /// returns the stored value as text.
        /// </summary>
        private static string GetFileResourceId(SolvaTraFileMetadata file)
        {
            if (file != null && TableContainsKey(GetFileAttributes(file), StringTable.Messages.mk1X6cchw(31192)))
            {
                return GetTableValue(GetFileAttributes(file), StringTable.Messages.mk1X6cchw(31212)).ToString();
            }
            return null;
        }

        private static string GetFolderResourceId(SolvaTraFolder folder)
        {
            if (folder != null && TableContainsKey(GetFolderAttributes(folder), StringTable.Messages.mk1X6cchw(31232)))
            {
                return GetTableValue(GetFolderAttributes(folder), StringTable.Messages.mk1X6cchw(31252)).ToString();
            }
            return null;
        }

        private void ConfigureCapabilities(NetworkCredential credential)
        {
            // The instance is created only on the first call, and later calls adjust the existing
            // flags.
            if (Capabilities == null)
            {
                Capabilities = new SolvaTraProviderCapabilities();
            }
            // The workspace flag is cleared only when a credential is given and its user name
            // fails CheckIsAppsAccount. Otherwise that flag keeps its prior value, while every
            // flag below is forced on each call.
            if (credential != null && !CheckIsAppsAccount((string)GetCredentialUserName(credential)))
            {
                SetCanCreateWorkSpaces(Capabilities, false);
            }
            SetCanMove(Capabilities, false);
            SetCanEdit(Capabilities, false);
            SetCanRenameFiles(Capabilities, false);
            SetCanMove(Capabilities, false);
            SetCanMoveFolders(Capabilities, false);
            SetCanDeleteFolders(Capabilities, false);
            SetCanSearchAllFiles(Capabilities, false);
            SetCanStoreAnyFileType(Capabilities, false);
            SetCanView(Capabilities, true);
            oOSTXhjkDdXgEOUUtgS(Capabilities, false);
            SetCanGetCollaborators(Capabilities, true);
            KeepSupportedFileTypes(Capabilities, false);
            SetCanSearchByWorkspace(Capabilities, true);
        }

        /// <summary>
        /// New files get a fixed string without any remote call. Otherwise the current metadata is
        /// fetched by unique id and the two last-modified values are compared.
        /// </summary>
        private string ResolveEntryUrl(SolvaTraFileMetadata file, bool isNew)
        {
            if (isNew)
            {
                return StringTable.Messages.mk1X6cchw(31272);
            }
            SolvaTraFileMetadata current = (SolvaTraFileMetadata)GetFileMetadataOf(this, GetUniqueId(file));
            if (!CheckConflict(this, GetLastModified(file), GetLastModified(current)))
            {
                return StringTable.Messages.mk1X6cchw(31486);
            }
            // When there is a conflict, both timestamps are logged and the operation is aborted
            // instead of returning a URL.
            LogDebugFormat(GetSitesLogger(), StringTable.Messages.mk1X6cchw(31278), GetLastModified(file), GetLastModified(current));
            throw new ApplicationException(StringTable.Messages.mk1X6cchw(31476));
        }

        private void ParseSiteUrl(string siteUrl)
        {
            // Dropping a trailing marker keeps the last-segment lookups below from returning an
            // empty string.
            if (EndsWithOrdinal(siteUrl, StringTable.Messages.mk1X6cchw(31492)))
            {
                siteUrl = (string)SubstringUpTo(siteUrl, TextLength(siteUrl) - 1);
            }
            // UserEmail is the last segment of the URL. The URL is then cut at its last marker, so
            // SiteName comes from the segment before it.
            UserEmail = (string)SubstringFrom(siteUrl, LastIndexOfOrdinal(siteUrl, StringTable.Messages.mk1X6cchw(31498)) + 1);
            siteUrl = (string)SubstringUpTo(siteUrl, LastIndexOfOrdinal(siteUrl, StringTable.Messages.mk1X6cchw(31504)));
            SiteName = (string)SubstringFrom(siteUrl, LastIndexOfOrdinal(siteUrl, StringTable.Messages.mk1X6cchw(31510)) + 1);
        }

        private string BuildFeedUrl(SitesFeedType feedType)
        {
            // The enum name is lowercased, so SitesFeedType.Content becomes "content". It is put
            // into the template together with SiteName and UserEmail, which ParseSiteUrl must
            // already have set.
            return (string)FormatText(StringTable.Messages.mk1X6cchw(31516), ToLowerText(feedType.ToString()), SiteName, UserEmail);
        }

        /// <summary>
        /// Builds an entry with a fixed category, a link to the parent's self-or-edit URI and the
        /// file as its media source. It then inserts the entry into the content feed and returns
        /// the created entry parsed from the response.
        /// </summary>
        private AtomEntry CreateContentEntry(string filePath, string contentType, AtomEntry parent, string title, string summary)
        {
            SiteEntry entry = new SiteEntry();
            AtomCategory category = new AtomCategory(StringTable.Messages.mk1X6cchw(31606), (AtomUri)ToAtomUri(StringTable.Messages.mk1X6cchw(31704)));
            SetCategoryLabel(category, StringTable.Messages.mk1X6cchw(31782));
            ((AtomCollectionBase<AtomCategory>)GetCategories(entry)).Add(category);
            AtomLink parentLink = new AtomLink(StringTable.Messages.mk1X6cchw(31806), StringTable.Messages.mk1X6cchw(31850));
            SetLinkHRef(parentLink, GetSelfOrEditUri(parent));
            ((AtomCollectionBase<AtomLink>)GetLinks(entry)).Add(parentLink);
            SetMediaSource(entry, new MediaFileSource(filePath, contentType));
            SetContentType(GetContent(entry), contentType);
            if (!IsNullOrEmptyText(title))
            {
                SetText(GetOrCreateTitle(entry), title);
            }
            else
            {
                // With a null or empty title, the media source's name becomes the title.
                SetText(GetOrCreateTitle(entry), GetMediaName(GetMediaSource(entry)));
            }
            SetText(GetOrCreateSummary(entry), summary);
            Stream stream = null;
            try
            {
                try
                {
                    Uri feedUri = new Uri(BuildFeedUrl(SitesFeedType.Content));
                    stream = (Stream)SendEntry(ServiceHolder.Service, feedUri, entry, GDataRequestType.Insert);
                    AtomFeed feed = new AtomFeed(feedUri, ServiceHolder.Service);
                    ParseFeed(feed, stream, AlternativeFormat.Atom);
                    // The insert response is parsed as a feed, and the created entry is read from
                    // index 0.
                    return ((AtomCollectionBase<AtomEntry>)GetFeedEntries(feed))[0];
                }
                catch (GDataRequestException ex)
                {
                    LogError(GetSitesLogger(), ConcatText(StringTable.Messages.mk1X6cchw(31940), ex));
                    // A set response body containing the table string becomes an
                    // ApplicationException. Any other request failure becomes a plain Exception,
                    // and both carry only a fixed message.
                    if (GetResponseString(ex) != null && TextContains(ToText(GetResponseString(ex)), StringTable.Messages.mk1X6cchw(32126)))
                    {
                        throw new ApplicationException(StringTable.Messages.mk1X6cchw(32136));
                    }
                    throw new Exception(StringTable.Messages.mk1X6cchw(32370));
                }
            }
            finally
            {
                // stream stays null if SendEntry throws. This block also runs after the return,
                // once ParseFeed has read the stream.
                if (stream != null)
                {
                    CloseStream(stream);
                }
            }
        }

        /// <summary>
        /// Builds the same entry as CreateContentEntry, but sends it with Update. Request failures
        /// go to ForwardSyncException, and if that returns, null is returned.
        /// </summary>
        private AtomEntry UpdateContentEntry(string filePath, SolvaTraFileMetadata file, string contentType, AtomEntry parent, string title, string summary)
        {
            SiteEntry entry = new SiteEntry();
            AtomCategory category = new AtomCategory(StringTable.Messages.mk1X6cchw(32496), (AtomUri)ToAtomUri(StringTable.Messages.mk1X6cchw(32594)));
            SetCategoryLabel(category, StringTable.Messages.mk1X6cchw(32672));
            ((AtomCollectionBase<AtomCategory>)GetCategories(entry)).Add(category);
            AtomLink parentLink = new AtomLink(StringTable.Messages.mk1X6cchw(32696), StringTable.Messages.mk1X6cchw(32740));
            SetLinkHRef(parentLink, GetSelfOrEditUri(parent));
            ((AtomCollectionBase<AtomLink>)GetLinks(entry)).Add(parentLink);
            SetMediaSource(entry, new MediaFileSource(filePath, contentType));
            SetContentType(GetContent(entry), contentType);
            if (!IsNullOrEmptyText(title))
            {
                SetText(GetOrCreateTitle(entry), title);
            }
            else
            {
                SetText(GetOrCreateTitle(entry), GetMediaName(GetMediaSource(entry)));
            }
            SetText(GetOrCreateSummary(entry), summary);
            AtomEntry result = null;
            try
            {
                // Update targets the entry's edit URI, so the unique id must be an absolute URI. A
                // UriFormatException from new Uri is not a GDataRequestException, so it is not
                // caught here.
                SetEditUri(entry, ToAtomUri(new Uri(GetUniqueId(file))));
                result = ServiceHolder.Service.Update<SiteEntry>(entry);
            }
            catch (GDataRequestException ex)
            {
                ForwardSyncException(AsObject(ex));
            }
            return result;
        }
    }
}
