/*
 * Wraps single property reads, property writes and library calls in one named method each,
 * covering NLog, string operations, SolvaTra files, folders and contacts, Hashtables, GData Atom
 * entries and streams, so the other provider parts call these instead. None of them keeps state.
 * Only IsDocumentOwner and CanEditDocument read the instance, through credentials and
 * IsReadOnlySession. Several take parameters typed object and cast or convert them inside, so a
 * wrong argument type shows up only when the call runs, as an InvalidCastException or a null.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Google.Documents;
using Google.GData.Client;
using Google.GData.Documents;
using NLog;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.DataSections;

namespace SolvaTra.ServiceProviders
{
    /// <summary>
    /// The one-line accessors the Google Docs parts call by name (logging, strings, metadata,
    /// Atom entries, streams).
    /// </summary>
    public partial class GoogleDocsServiceProvider
    {
        // logging
        private static object GetLogger() { return GoogleHelper.log; }
        /// <summary>
        /// The logger arrives as object and is cast back to NLog's Logger, so any other object
        /// throws InvalidCastException here and in the next two.
        /// </summary>
        private static void WriteDebug(object logger, object message) { ((Logger)logger).Debug(message); }
        /// <summary>
        /// The format uses NLog's positional placeholders, {0} and {1}, filled with a and b in that
        /// order.
        /// </summary>
        private static void LogDebugWithTwoValues(object logger, string format, object a, object b) { ((Logger)logger).Debug(format, a, b); }
        private static void LogDebugWithThreeValues(object logger, string format, object a, object b, object c) { ((Logger)logger).Debug(format, a, b, c); }

        // strings
        private static string ConcatObjects(params object[] values) { return string.Concat(values); }
        /// <summary>
        /// The params array means a null item adds nothing: ConcatStrings("a", null, "b") gives
        /// "ab".
        /// </summary>
        private static string ConcatStrings(params object[] values) { return string.Concat(values); }
        private static string ConcatStringArray(string[] values) { return string.Concat(values); }
        private static bool StringContains(string text, string value) { return text.Contains(value); }
        /// <summary>
        /// Each argument goes through 'as string', so a non-string becomes null; two non-strings
        /// therefore compare equal, e.g. StringEquals(1, 2) is true.
        /// </summary>
        private static bool StringEquals(object a, object b) { return string.Equals(a as string, b as string); }
        /// <summary>
        /// True for null, for "" and for any non-string value, since 'as' turns the latter into
        /// null.
        /// </summary>
        private static bool IsNullOrEmptyString(object value) { return string.IsNullOrEmpty(value as string); }
        /// <summary>
        /// Unlike IsNullOrEmptyString, this one dereferences value, so null throws
        /// NullReferenceException.
        /// </summary>
        private static bool IsEmptyString(string value) { return value.Length == 0; }
        /// <summary>
        /// Ordinal, so characters are matched by code with no culture rules; -1 when value is not
        /// found.
        /// </summary>
        private static int IndexOfString(string text, string value) { return text.IndexOf(value, StringComparison.Ordinal); }
        private static int LastIndexOfString(string text, string value) { return text.LastIndexOf(value, StringComparison.Ordinal); }
        /// <summary>
        /// Throws ArgumentOutOfRangeException when start plus length runs past the end of text.
        /// </summary>
        private static string GetSubstring(string text, int start, int length) { return text.Substring(start, length); }
        private static string GetNewLine() { return Environment.NewLine; }

        // metadata, folders, files
        private static string GetMetadataUniqueId(SolvaTraFileMetadata m) { return m.UniqueId; }
        private static Hashtable GetMetadataAttributes(SolvaTraFileMetadata m) { return m.Attributes; }
        private static OfficeFileType GetMetadataFileType(SolvaTraFileMetadata m) { return m.FileType; }
        private static void SetMetadataFileType(SolvaTraFileMetadata m, OfficeFileType type) { m.FileType = type; }
        private static string GetMetadataName(SolvaTraFileMetadata m) { return m.Name; }
        /// <summary>
        /// Name and Title always get the same value.
        /// </summary>
        private static void SetMetadataName(SolvaTraFileMetadata m, string name) { m.Name = name; m.Title = name; }
        /// <summary>
        /// Both time fields are set together, so they never differ after this call.
        /// </summary>
        private static void SetMetadataModified(SolvaTraFileMetadata m, DateTime time) { m.LastModified = time; m.UpdatedTime = time; }
        /// <summary>The entry's address is also the file's id: GetFileMetadata, DeleteFile and UpdateFile take it apart.</summary>
        private static void SetMetadataUrl(SolvaTraFileMetadata m, string url) { m.Url = url; m.UniqueId = url; }
        private static void SetMetadataAlternateUrl(SolvaTraFileMetadata m, string url) { m.AlternateUrl = url; }
        private static void SetMetadataDescription(SolvaTraFileMetadata m, string text) { m.Description = text; }
        private static string GetFolderUniqueId(SolvaTraFolder f) { return f.UniqueId; }
        private static void SetFileName(SolvaTraFile f, string name) { f.FileName = name; }
        private static string GetFileName(SolvaTraFile f) { return f.FileName; }
        private static void SetFileLocalPath(SolvaTraFile f, string path) { f.ContentPath = path; }
        private static string GetFileLocalPath(SolvaTraFile f) { return f.ContentPath; }
        private static string GetEmailAddress(SolvaTraEmail e) { return e.Address; }
        private static void SetEmailAddress(SolvaTraEmail e, string address) { e.Address = address; }
        private static void SetContactName(SolvaTraContact c, string name) { c.Name = name; }
        private static SolvaTraContact GetCollaboratorContact(SolvaTraCollaborator c) { return c.Contact; }
        private static SolvaTraPremissions GetCollaboratorPermissions(SolvaTraCollaborator c) { return c.Permissions; }
        /// <summary>
        /// Forwards to the instance's MoveFile with the file, then the source folder, then the
        /// target folder.
        /// </summary>
        private static void MoveFile2(GoogleDocsServiceProvider p, SolvaTraFileMetadata file, SolvaTraFolder source, SolvaTraFolder target) { p.MoveFile(file, source, target); }
        private static SolvaTraFileMetadata GetFileMetadataByPath(GoogleDocsServiceProvider p, string fileId) { return p.GetFileMetadataByPath(fileId); }
        /// <summary>
        /// The bytes, type and name are passed through unchanged to SaveBytesToFile, and its string
        /// is returned.
        /// </summary>
        private static string CreateDocumentFromBytes(byte[] bytes, OfficeFileType type, string name) { return SaveBytesToFile(bytes, type, name); }

        // hashtables
        private static object GetHashtableValue(Hashtable table, object key) { return table[key]; }
        /// <summary>
        /// Uses the indexer, not Hashtable.Add, so an existing key is overwritten instead of
        /// throwing.
        /// </summary>
        private static void AddToHashtable(Hashtable table, object key, object value) { table[key] = value; }
        /// <summary>
        /// True even when the stored value is null, which a null check on GetHashtableValue would
        /// not tell apart from a missing key.
        /// </summary>
        private static bool HashtableContainsKey(Hashtable table, object key) { return table.ContainsKey(key); }

        // Atom entries
        private static AtomCollectionBase<AtomCategory> GetEntryCategories(AtomEntry e) { return e.Categories; }
        private static AtomCollectionBase<AtomPerson> GetEntryAuthors(AtomEntry e) { return e.Authors; }
        private static AtomCollectionBase<AtomLink> GetEntryLinks(AtomEntry e) { return e.Links; }
        private static AtomTextConstruct GetEntryTitle(AtomEntry e) { return e.Title; }
        private static DateTime GetEntryUpdated(AtomEntry e) { return e.Updated; }
        private static AtomUri GetEntryEditUri(AtomEntry e) { return e.EditUri; }
        private static AtomUri GetEntrySelfUri(AtomEntry e) { return e.SelfUri; }
        private static AtomUri GetEntryAlternateUri(AtomEntry e) { return e.AlternateUri; }
        private static AtomContent GetEntryContent(AtomEntry e) { return e.Content; }
        private static AtomUri GetCategoryScheme(AtomCategory c) { return c.Scheme; }
        private static string GetCategoryTerm(AtomCategory c) { return c.Term; }
        private static string GetCategoryLabel(AtomCategory c) { return c.Label; }
        private static string GetPersonEmail(AtomPerson p) { return p.Email; }
        private static string GetPersonName(AtomPerson p) { return p.Name; }
        /// <summary>
        /// A missing title gives null instead of throwing; the content-type, link and URI readers
        /// below guard null the same way.
        /// </summary>
        private static string GetTextConstructText(AtomTextConstruct t) { return t == null ? null : t.Text; }
        private static string GetContentType(AtomContent c) { return c == null ? null : c.Type; }
        /// <summary>
        /// Not guarded: a null content throws NullReferenceException.
        /// </summary>
        private static AtomUri GetContentSrc(AtomContent c) { return c.Src; }
        private static string GetLinkRel(AtomLink l) { return l.Rel; }
        private static string GetLinkHref(AtomLink l) { return l.HRef == null ? null : l.HRef.Content; }
        private static string GetUriContent(AtomUri u) { return u == null ? null : u.Content; }
        private static string GetUriString(Uri u) { return u.ToString(); }
        private static bool UriNotEqual(AtomUri a, AtomUri b) { return a != b; }

        // document entries
        private static DocumentEntry GetDocumentEntry(Document d) { return d.DocumentEntry; }
        private static string GetDocumentResourceId(DocumentEntry e) { return e.ResourceId; }
        private static DateTime? GetDocumentLastViewed(DocumentEntry e) { return e.LastViewed; }
        /// <summary>
        /// An entry never viewed gives DateTime.MinValue, which sorts before any real date.
        /// </summary>
        private static DateTime GetDateValue(DateTime? value) { return value ?? DateTime.MinValue; }
        private static DateTime GetDocumentEdited(DocumentEntry e) { return e.Edited; }
        /// <summary>
        /// Owner when any author's email equals the signed-in user name, ignoring case; an entry
        /// with no authors has no owner.
        /// </summary>
        private bool IsDocumentOwner(DocumentEntry e) { return e.Authors.Any(a => string.Equals(a.Email, credentials.UserName, StringComparison.OrdinalIgnoreCase)); }
        /// <summary>The server hands an edit address only to those who may write.</summary>
        private static bool IsDocumentWriter(DocumentEntry e) { return e.EditUri != null; }
        /// <summary>
        /// Needs both a session that is not read-only and an edit address; IsDocumentWriter checks
        /// only the address.
        /// </summary>
        private bool CanEditDocument(DocumentEntry e) { return !IsReadOnlySession && e.EditUri != null; }

        // service and streams
        private static void DeleteEntry(Service service, Uri uri, string etag) { service.Delete(uri, etag); }
        /// <summary>
        /// The response stream is handed back open, so whoever receives it must close it.
        /// </summary>
        private static Stream QueryByUri(Service service, Uri uri) { return service.Query(uri); }
        private static Stream DownloadDocument(DocumentsRequest request, Document document, Document.DownloadType type) { return request.Download(document, type); }
        /// <summary>
        /// Stream.Read may fill fewer than count bytes and returns 0 only at the end of the stream.
        /// </summary>
        private static int ReadFromStream(Stream s, byte[] buffer, int offset, int count) { return s.Read(buffer, offset, count); }
        private static void WriteToStream(Stream s, byte[] buffer, int offset, int count) { s.Write(buffer, offset, count); }
        /// <summary>
        /// ToArray copies the whole written content, whatever the stream's current Position.
        /// </summary>
        private static byte[] GetStreamBytes(MemoryStream s) { return s.ToArray(); }

        // side-bar sections
        private static void SetSectionItemTitle(SolvaTraSectionItemListData data, string title) { data.Label = title; }
        /// <summary>
        /// Calls AddDataSet, so each call adds another data set to the section rather than
        /// replacing one.
        /// </summary>
        private static void SetSectionData(SolvaTraSection section, ISolvaTraSectionData data) { section.AddDataSet(data); }
        /// <summary>
        /// Likewise adds a panel on each call.
        /// </summary>
        private static void SetSectionPanel(SolvaTraSection section, ISolvaTraSectionPanel panel) { section.AddSectionPanel(panel); }
    }
}
