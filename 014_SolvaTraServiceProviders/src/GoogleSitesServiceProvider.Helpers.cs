/*
 * Supports the Google Sites provider: the constructor sets up an empty resource cache, the sync
 * parameters and the capabilities, and two small closures sign in and then read either a site's
 * access-control feed or one page. Atom entries from the Sites feeds turn into SolvaTraFolder
 * objects for pages and SolvaTraFileMetadata objects for attachments, each tagged with its Atom
 * id, and an attachment's bytes are fetched by re-reading its entry and following the content
 * source. Three side-bar methods map a selected file to the site's collaborators, its recent
 * changes and the other attachments of the same page. The closures call Login before touching
 * ServiceHolder; DownloadContent and ExtractParentAndTitle use it directly, so ServiceHolder has
 * to be set before either runs. The rest are one-line wrappers and capability setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Google.GData.AccessControl;
using Google.GData.Client;
using NLog;
using SolvaTra.Common.Config;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.ServiceProviders.Common;

namespace SolvaTra.ServiceProviders
{
    public partial class GoogleSitesServiceProvider
    {
        /// <summary>
        /// Null until assigned; every member here that queries Google goes through its Service.
        /// </summary>
        private SitesRequest ServiceHolder;
        /// <summary>
        /// Reads and writes go to ConfigManager's shared settings, so a value saved through it is
        /// seen by anything reading the same setting name.
        /// </summary>
        private readonly ProviderConfig m_mconfig = new ProviderConfig();

        public GoogleSitesServiceProvider()
        {
            // Each provider instance starts with its own empty cache.
            ResourceCache = new Hashtable();
            PopulateSyncParameters();
            ConfigureCapabilities(null);
        }

        /// <summary>The Sites feeds: a site's pages, the user's sites, a site's recent changes.</summary>
        private enum SitesFeedType
        {
            /// <summary>
            /// Passed to BuildFeedUrl; GetDocsDocumentType always builds on the Content feed.
            /// </summary>
            Content,
            Site,
            Activity
        }

        /// <summary>Attribute keys the provider keeps on files and folders.</summary>
        internal static class GenericXmlAttributes
        {
            /// <summary>The Atom id of the entry a file or folder was read from.</summary>
            public const string AtomId = "AtomId";
        }

        /// <summary>The provider's settings, kept with the user's settings.</summary>
        private class ProviderConfig
        {
            /// <summary>
            /// Returns the raw setting as object, so callers cast it to the type they expect.
            /// </summary>
            public object GetConfigUserOptions(ConfigManager.SettingName name) { return ConfigManager.GetSetting(name); }
            public void SaveProviderSettings(ConfigManager.SettingName name, string value) { ConfigManager.SetSetting(name, value); }
        }

        /// <summary>Reads the collaborators of the current site from its access-control feed.</summary>
        private class CollaboratorsClosure
        {
            public GoogleSitesServiceProvider Provider;
            public List<SolvaTraCollaborator> Collaborators;

            public void Run()
            {
                // For an Apps account the domain is the part of the user name after '@', so "x@d"
                // gives "d"; every other account uses the literal "site". A name without '@' would
                // give the whole name, since IndexOf returns -1 and Substring(0) keeps everything.
                string domain = Provider.CheckIsAppsAccount(Provider.Credentials.UserName)
                    ? Provider.Credentials.UserName.Substring(Provider.Credentials.UserName.IndexOf('@') + 1) : "site";
                // Signs in first, so ServiceHolder holds a service with the current credentials
                // before the query runs.
                Provider.Login(Provider.Credentials);
                // The access-control feed address is built from the domain and then the site name,
                // in that order.
                var uri = new Uri(string.Format("https://sites.google.com/feeds/acl/site/{0}/{1}", domain, Provider.SiteName));
                var feed = new AclFeed(uri, Provider.ServiceHolder.Service);
                // Parses the query's response as Atom, which fills feed.Entries.
                feed.Parse(Provider.ServiceHolder.Service.Query(uri), AlternativeFormat.Atom);
                // Each access-control entry becomes one collaborator whose only email is the
                // entry's scope value and whose permissions come from ConvertRoleToPermissions.
                // Cast throws if any entry is not an AclEntry, and the new list replaces any
                // earlier Collaborators.
                Collaborators = feed.Entries.Cast<AclEntry>().Select(acl => new SolvaTraCollaborator(
                    new SolvaTraContact { Emails = { new SolvaTraEmail { Address = acl.Scope.Value } } },
                    ConvertRoleToPermissions(acl.Role))).ToList();
            }
        }

        /// <summary>Reads one folder (a page) by its address.</summary>
        private class FolderLookup
        {
            /// <summary>
            /// The page entry's address, passed to Service.Get exactly as stored.
            /// </summary>
            public string FolderId;
            public GoogleSitesServiceProvider Provider;
            public SolvaTraFolder Folder;

            public void LoadFolder()
            {
                Provider.Login(Provider.Credentials);
                // Signs in first, then overwrites Folder with the parsed page on every call.
                Folder = Provider.ParseFolder(Provider.ServiceHolder.Service.Get(FolderId));
            }
        }

        private static string KindOf(AtomEntry entry)
        {
            // Only the first category counts; an entry with no categories gets an empty kind.
            AtomCategory kind = entry.Categories.FirstOrDefault();
            if (kind == null) return string.Empty;
            // The label wins when present; otherwise the kind is the part of the term after its
            // last '#', so a term ending "#filecabinet" gives "filecabinet". A term without '#'
            // comes back whole, since LastIndexOf gives -1 and Substring(0) keeps it all.
            return kind.Label ?? kind.Term.Substring(kind.Term.LastIndexOf('#') + 1);
        }

        /// <summary>A page of the site as a folder.</summary>
        private SolvaTraFolder ParseFolder(AtomEntry entry)
        {
            // The self address when present, otherwise the Atom id; the same string becomes the
            // folder's Uri, Path and relativePath.
            string self = entry.SelfUri == null ? entry.Id.AbsoluteUri : entry.SelfUri.Content;
            // The folder's unique id is the Atom id, which can differ from the self address held
            // in Uri.
            var folder = new SolvaTraFolder(entry.Id.AbsoluteUri, this)
            {
                Name = entry.Title.Text,
                Uri = self,
                Path = self,
                relativePath = self,
                WorkspaceUri = GetSiteUrl(),
                syncRoot = GetSiteUrl()
            };
            // Stores the Atom id again as an attribute, so the folder can be matched to its entry
            // later.
            folder.Attributes[GenericXmlAttributes.AtomId] = entry.Id.AbsoluteUri;
            // Stores the page kind that KindOf derived.
            folder.Attributes[GoogleAttribute.TYPE] = KindOf(entry);
            return folder;
        }

        /// <summary>An attachment (an entry with file content) as file metadata; null for any other entry.</summary>
        private SolvaTraFileMetadata ParseFileMetadata(AtomEntry entry)
        {
            // Only entries with a content source count as attachments; a page or any other entry
            // gives null, as does a null entry.
            if (entry == null || entry.Content == null || entry.Content.Src == null)
                return null;
            // Self address when present, otherwise the Atom id, exactly as ParseFolder does.
            string self = entry.SelfUri == null ? entry.Id.AbsoluteUri : entry.SelfUri.Content;
            // UniqueId is the Atom id, which is the value DownloadContent later passes to
            // Service.Get.
            var file = new SolvaTraFileMetadata(this)
            {
                UniqueId = entry.Id.AbsoluteUri,
                Name = entry.Title.Text,
                Title = entry.Title.Text,
                LastModified = entry.Updated,
                UpdatedTime = entry.Updated,
                Url = entry.EditUri == null ? self : entry.EditUri.Content,
                AlternateUrl = entry.AlternateUri == null ? null : entry.AlternateUri.Content,
                Path = self,
                relativePath = self,
                syncRoot = GetSiteUrl(),
                UpdateToken = entry.Etag,
                FileType = GetOfficeFileType(Path.GetExtension(entry.Title.Text ?? string.Empty).ToLowerInvariant())
            };
            // The parent is the first link whose rel ends in "#parent"; its address becomes
            // ParentId, which GetThirdSectionItems uses to find the other files of the same page.
            AtomLink parent = entry.Links.FirstOrDefault(l => l.Rel != null && l.Rel.EndsWith("#parent"));
            // No such link leaves ParentId null, and the side-bar's third section then shows
            // nothing.
            file.ParentId = parent == null ? null : parent.HRef.Content;
            // Each Atom author becomes a contact with a name and exactly one email.
            file.Authors.AddRange(entry.Authors.Select(a => new SolvaTraContact { Name = a.Name, Emails = { new SolvaTraEmail { Address = a.Email } } }));
            file.Attributes[GenericXmlAttributes.AtomId] = entry.Id.AbsoluteUri;
            // The MIME type is stored under the plain key "ContentType", not under a
            // GenericXmlAttributes constant.
            file.Attributes["ContentType"] = entry.Content.Type;
            return file;
        }

        private byte[] DownloadContent(SolvaTraFileMetadata file)
        {
            // Re-reads the entry by its UniqueId to get the current content source, instead of
            // trusting an older copy of the metadata.
            AtomEntry entry = ServiceHolder.Service.Get(file.UniqueId);
            // Both streams are disposed when the using blocks end, even when reading fails.
            using (Stream content = ServiceHolder.Service.Query(new Uri(entry.Content.Src.Content)))
            using (var memory = new MemoryStream())
            {
                // CopyTo reads to the end of the stream, so the whole attachment is held in memory
                // before ToArray copies it out.
                content.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>A page name may hold only letters, digits, '-' and '_'.</summary>
        private static bool IsValidPageName(string name)
        {
            // Anchored at both ends with '+', so an empty name fails, as does any space or dot:
            // "my-page_2" passes and "my page" fails. A null name throws ArgumentNullException.
            return Regex.IsMatch(name, "^[A-Za-z0-9_-]+$");
        }

        private string GetMimeType(string path)
        {
            // The extension is lowercased first, so ".DOCX" and ".docx" match the same type; when
            // GetContentType gives null the generic binary type is used instead. A path without an
            // extension looks up the empty string.
            return GetContentType(GetOfficeFileType(Path.GetExtension(path ?? string.Empty).ToLowerInvariant())) ?? "application/octet-stream";
        }

        /// <summary>The category feed of the site's content of the given kind.</summary>
        private object GetDocsDocumentType(string kind)
        {
            // Appends the kind as a category segment, so kind "attachment" gives the content feed
            // address followed by "/-/attachment".
            return BuildFeedUrl(SitesFeedType.Content) + "/-/" + kind;
        }

        /// <summary>The first entry of the feed at the address, whose parent and title the update keeps.</summary>
        private AtomEntry ExtractParentAndTitle(Uri uri)
        {
            // Passes OriginalString, so the address goes out as it was written rather than in
            // Uri's normalised form.
            return ServiceHolder.Service.Get(uri.OriginalString);
        }

        private Stream OpenReadOnlyFile(string path)
        {
            // FileShare.ReadWrite lets the file open while another process still has it open for
            // writing; the stream returned belongs to the caller to dispose.
            return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        private static OfficeFileType GetTypeForExtension(string extension)
        {
            // Takes the extension without its dot, so "docx" is looked up as ".docx".
            return GetOfficeFileType("." + extension);
        }

        private static bool IsRetryableException(Exception ex) { return IsRetriableError(ex); }
        /// <summary>
        /// CheckExceptionAndRetry and isValid below do the same thing: both forward to ShouldRetry
        /// with the same two arguments.
        /// </summary>
        private static bool CheckExceptionAndRetry(Exception ex, int retriesLeft) { return ShouldRetry(ex, retriesLeft); }
        private static bool isValid(Exception ex, int retriesLeft) { return ShouldRetry(ex, retriesLeft); }

        private void OnRetryException(Exception ex)
        {
            // Logs only the exception message, not its stack trace.
            logger.Warn("Google Sites request failed, retrying: {0}", ex.Message);
            // Logout runs after every failed attempt that gets here.
            Logout();
        }

        /// <summary>Side-bar: the site's collaborators.</summary>
        private ISolvaTraObject[] GetFirstSectionItems(ISolvaTraObject file)
        {
            var meta = file as SolvaTraFileMetadata;
            // Any object that is not file metadata gives an empty array instead of a lookup.
            return meta == null ? new ISolvaTraObject[0] : GetFileCollaborators(meta).ToArray();
        }

        /// <summary>Side-bar: the site's recent changes.</summary>
        private ISolvaTraObject[] GetActivityItems(ISolvaTraObject file)
        {
            // GetActivities takes no argument, so every file shows the same site-wide list of
            // changes.
            return file is SolvaTraFileMetadata ? GetActivities() : new ISolvaTraObject[0];
        }

        /// <summary>Side-bar: the other files of the file's page.</summary>
        private ISolvaTraObject[] GetThirdSectionItems(ISolvaTraObject file)
        {
            var meta = file as SolvaTraFileMetadata;
            if (meta == null || meta.ParentId == null)
                return new ISolvaTraObject[0];
            // Lists the files of the parent page, leaving out the selected file by comparing
            // UniqueId.
            return GetFileMetadataByFolderId(meta.ParentId).Where(f => f.UniqueId != meta.UniqueId).ToArray();
        }

        // ---- one-line accessors the obfuscated parts call by name ----
        private static bool TextContains(string text, string value) { return text.Contains(value); }
        private static int TextLength(string text) { return text.Length; }
        private static int IndexOfOrdinal(string text, string value) { return text.IndexOf(value, StringComparison.Ordinal); }
        private static int LastIndexOfOrdinal(string text, string value) { return text.LastIndexOf(value, StringComparison.Ordinal); }
        private static string TrimText(string text) { return text.Trim(); }
        /// <summary>
        /// Returns a string typed as object, as do the next two, so callers cast the result back.
        /// </summary>
        private static object SubstringOf(string text, int start, int length) { return text.Substring(start, length); }
        /// <summary>
        /// Throws ArgumentOutOfRangeException when start is past the end of the text.
        /// </summary>
        private static object SubstringFrom(string text, int start) { return text.Substring(start); }
        private static object SubstringUpTo(string text, int length) { return text.Substring(0, length); }
        private static bool EndsWithOrdinal(string text, string value) { return text.EndsWith(value, StringComparison.Ordinal); }
        private static object FormatText(string format, params object[] args) { return string.Format(format, args); }
        /// <summary>
        /// ToLower follows the current culture, unlike the invariant lowering ParseFileMetadata
        /// uses for extensions.
        /// </summary>
        private static object ToLowerText(string text) { return text.ToLower(); }
        private static bool IsNullOrEmptyText(string text) { return string.IsNullOrEmpty(text); }
        private static object ConcatText(object a, object b) { return string.Concat(a, b); }
        /// <summary>
        /// Looks the logger up on every call; NLog returns the same logger for the same name.
        /// </summary>
        private static Logger GetSitesLogger() { return LogManager.GetLogger("SolvaTra.ServiceProviders.GoogleSites"); }
        private static void LogDebug(Logger logger, string message) { logger.Debug(message); }
        private static void LogError(Logger logger, object message) { logger.Error(message); }
        private static void LogDebugFormat(Logger logger, string format, object a, object b) { logger.Debug(format, a, b); }
        private static bool TableContainsKey(Hashtable table, object key) { return table.ContainsKey(key); }
        private static object GetTableValue(Hashtable table, object key) { return table[key]; }
        private static Hashtable GetFileAttributes(SolvaTraFileMetadata file) { return file.Attributes; }
        private static Hashtable GetFolderAttributes(SolvaTraFolder folder) { return folder.Attributes; }
        /// <summary>
        /// Returns only the user name; nothing here reads the password.
        /// </summary>
        private static object GetCredentialUserName(NetworkCredential credential) { return credential.UserName; }
        private static void SetCanCreateWorkSpaces(SolvaTraProviderCapabilities c, bool value) { c.CanCreateWorkSpaces = value; }
        private static void SetCanMove(SolvaTraProviderCapabilities c, bool value) { c.CanMove = value; }
        private static void SetCanEdit(SolvaTraProviderCapabilities c, bool value) { c.CanEdit = value; }
        private static void SetCanRenameFiles(SolvaTraProviderCapabilities c, bool value) { c.CanRenameFiles = value; }
        private static void SetCanMoveFolders(SolvaTraProviderCapabilities c, bool value) { c.CanMoveFolders = value; }
        private static void SetCanDeleteFolders(SolvaTraProviderCapabilities c, bool value) { c.CanDeleteFolders = value; }
        private static void SetCanSearchAllFiles(SolvaTraProviderCapabilities c, bool value) { c.CanSearchAllFiles = value; }
        private static void SetCanStoreAnyFileType(SolvaTraProviderCapabilities c, bool value) { c.CanStoreAnyFileType = value; }
        private static void SetCanView(SolvaTraProviderCapabilities c, bool value) { c.CanView = value; }
        private static void oOSTXhjkDdXgEOUUtgS(SolvaTraProviderCapabilities c, bool value) { c.UploadWithLicenseOnly = value; }
        private static void SetCanGetCollaborators(SolvaTraProviderCapabilities c, bool value) { c.CanGetCollaborators = value; }
        /// <summary>
        /// True keeps the current list and false replaces it with an empty array, so this never
        /// adds file types.
        /// </summary>
        private static void KeepSupportedFileTypes(SolvaTraProviderCapabilities c, bool value) { c.SupportedFileTypes = value ? c.SupportedFileTypes : new OfficeFileType[0]; }
        private static void SetCanSearchByWorkspace(SolvaTraProviderCapabilities c, bool value) { c.CanSearchByWorkspace = value; }
        /// <summary>
        /// Returns the metadata typed as object, so the caller casts it back.
        /// </summary>
        private static object GetFileMetadataOf(GoogleSitesServiceProvider p, string fileId) { return p.GetFileMetadata(fileId); }
        private static string GetUniqueId(SolvaTraFileMetadata file) { return file.UniqueId; }
        private static DateTime GetLastModified(SolvaTraFileMetadata file) { return file.LastModified; }
        /// <summary>
        /// Passes the local time first and the remote time second to HasConflict.
        /// </summary>
        private static bool CheckConflict(GoogleSitesServiceProvider p, DateTime local, DateTime remote) { return p.HasConflict(local, remote); }
        private static object GetCategories(AtomEntry e) { return e.Categories; }
        private static void SetCategoryLabel(AtomCategory c, string label) { c.Label = label; }
        /// <summary>
        /// Wraps a string as an AtomUri; the overload further down takes a Uri instead.
        /// </summary>
        private static object ToAtomUri(string uri) { return new AtomUri(uri); }
        private static object GetLinks(AtomEntry e) { return e.Links; }
        private static void SetLinkHRef(AtomLink link, AtomUri href) { link.HRef = href; }
        /// <summary>
        /// Self address when present, otherwise the edit address; null when the entry has neither.
        /// </summary>
        private static AtomUri GetSelfOrEditUri(AtomEntry e) { return e.SelfUri ?? e.EditUri; }
        private static void SetMediaSource(SiteEntry e, MediaFileSource media) { e.MediaSource = media; }
        private static AtomContent GetContent(AtomEntry e) { return e.Content; }
        private static void SetContentType(AtomContent c, string type) { c.Type = type; }
        /// <summary>
        /// Creates and attaches an empty title when none exists, so the caller always gets an
        /// object it can set text on.
        /// </summary>
        private static AtomTextConstruct GetOrCreateTitle(AtomEntry e) { return e.Title ?? (e.Title = new AtomTextConstruct()); }
        private static void SetText(AtomTextConstruct t, string text) { t.Text = text; }
        /// <summary>
        /// Same as GetOrCreateTitle, for the summary.
        /// </summary>
        private static AtomTextConstruct GetOrCreateSummary(AtomEntry e) { return e.Summary ?? (e.Summary = new AtomTextConstruct()); }
        private static MediaFileSource GetMediaSource(SiteEntry e) { return e.MediaSource; }
        private static string GetMediaName(MediaFileSource media) { return media.Name; }
        private static void SetEditUri(AtomEntry e, AtomUri editUri) { e.EditUri = editUri; }
        private static AtomUri ToAtomUri(Uri uri) { return new AtomUri(uri); }
        /// <summary>
        /// Sends the entry to the address with the given request type and returns the server's
        /// reply typed as object.
        /// </summary>
        private static object SendEntry(Service s, Uri uri, AtomEntry e, GDataRequestType type) { return s.EntrySend(uri, e, type); }
        /// <summary>
        /// Parsing fills feed.Entries from the stream in the given format.
        /// </summary>
        private static void ParseFeed(AtomFeed feed, Stream stream, AlternativeFormat format) { feed.Parse(stream, format); }
        private static object GetFeedEntries(AtomFeed feed) { return feed.Entries; }
        private static void CloseStream(Stream stream) { stream.Close(); }
        /// <summary>
        /// The server's error body, returned as object.
        /// </summary>
        private static object GetResponseString(GDataRequestException ex) { return ex.ResponseString; }
        private static string ToText(object response) { return response.ToString(); }
        private static object AsObject(Exception ex) { return ex; }
        /// <summary>
        /// Casts back to Exception, so any other object throws InvalidCastException before
        /// HandleSyncException runs.
        /// </summary>
        private static void ForwardSyncException(object ex) { HandleSyncException((Exception)ex); }
    }

    /// <summary>A Sites content entry; it carries the file when it is an attachment.</summary>
    public class SiteEntry : AbstractEntry
    {
        /// <summary>The entry whose parent and title this one keeps on update.</summary>
        public AtomEntry MetaDataEntry { get; set; }

        /// <summary>The version (ETag) the update is made against.</summary>
        public string Link
        {
            // Link is another name for the entry's Etag: reading or writing either one reads or
            // writes the same value.
            get { return Etag; }
            set { Etag = value; }
        }
    }
}

namespace SolvaTra.ServiceProviders.Common
{
    /// <summary>Attribute keys of Google folders.</summary>
    public static class GoogleAttribute
    {
        /// <summary>The kind of the page a folder stands for.</summary>
        public const string TYPE = "Type";
    }

    /// <summary>
    /// Holds the kinds a page's type attribute can be compared with.
    /// </summary>
    public static class GoogleFolderAttribute
    {
        /// <summary>The kind of a file-cabinet page.</summary>
        public const string TYPE_CABINET = "filecabinet";
    }
}

namespace SolvaTra.Configuration
{
    public static class ApplicationConfiguration
    {
        /// <summary>
        /// Same text as GoogleDocsQueryAttributes.ApplicationName.
        /// </summary>
        public const string ApplicationName = "SolvaTra";
    }
}
