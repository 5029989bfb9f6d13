// Stands in for the Google Documents List client (Google.GData.Documents, Google.Documents) and the
// access-control feed client (Google.GData.AccessControl): typed entries and requests over the
// local store of Client.cs / LocalStore.cs.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Google.GData.Client;

namespace Google.GData.Documents
{
    public class DocumentsService : MediaService
    {
        public DocumentsService() : base("writely", "SolvaTra") { }
        public DocumentsService(string applicationName) : base("writely", applicationName) { }
        internal override AtomEntry CreateEntry() { return new DocumentEntry(); }
        internal override AtomFeed CreateFeed(Uri uri) { return new DocumentsFeed(uri, this); }
    }

    public class DocumentsFeed : AtomFeed
    {
        public DocumentsFeed(Uri uriBase, IService iService) : base(uriBase, iService) { }
        internal override AtomEntry CreateFeedEntry() { return new DocumentEntry(); }
    }

    public class DocumentsListQuery : FeedQuery
    {
        public DocumentsListQuery() : base("https://docs.google.com/feeds/default/private/full") { }
        public DocumentsListQuery(string queryUri) : base(queryUri) { }
    }

    public class DocumentEntry : AtomEntry
    {
        private string Kind
        {
            get
            {
                var c = Categories.FirstOrDefault(x => x.Scheme != null && x.Scheme.Content == "http://schemas.google.com/g/2005#kind");
                return c == null || c.Term == null ? string.Empty : c.Term.Substring(c.Term.LastIndexOf('#') + 1);
            }
        }

        public bool IsFolder { get { return Kind == "folder"; } }
        public bool IsFile { get { return Kind == "file"; } }
        public bool IsDocument { get { return Kind == "document"; } }
        public bool IsSpreadsheet { get { return Kind == "spreadsheet"; } }
        public bool IsPresentation { get { return Kind == "presentation"; } }
        public bool IsPDF { get { return Kind == "pdf"; } }

        /// <summary>When the content was last read; null when never.</summary>
        public DateTime? LastViewed { get; private set; }

        public DateTime Edited { get { return Updated; } }

        internal override void Read(XElement x)
        {
            base.Read(x);
            DateTime viewed;
            if (DateTime.TryParse((string)x.Element("lastViewed"), null, System.Globalization.DateTimeStyles.RoundtripKind, out viewed)) LastViewed = viewed.ToLocalTime();
        }

        /// <summary>"kind:key", the last segment of the id.</summary>
        public string ResourceId
        {
            get { return Id == null ? null : Uri.UnescapeDataString(Id.Content.Substring(Id.Content.LastIndexOf('/') + 1)); }
        }
    }
}

namespace Google.Documents
{
    using Google.GData.Documents;

    public class Document : Entry
    {
        public enum DownloadType { txt, odt, pdf, html, rtf, doc, png, zip, jpeg, svg, xls, ods, csv, tsv, ppt, swf }

        public DocumentEntry DocumentEntry { get { return (DocumentEntry)AtomEntry; } }
    }

    public class DocumentsRequest : FeedRequest<DocumentsService>
    {
        public DocumentsRequest(RequestSettings settings) : base(settings) { }

        /// <summary>The document's content. The store keeps what was uploaded and does no format conversion.</summary>
        public Stream Download(Document document, Document.DownloadType type)
        {
            AtomUri self = document.AtomEntry.SelfUri;
            // The type argument is never used here: this stub always returns the stored bytes
            // through the entry's content address, while the real client asks the server to export
            // the document in the chosen format.
            return Service.Query(new Uri(self.Content + "/content"));
        }
    }
}

namespace Google.GData.AccessControl
{
    public class AclRole
    {
        public AclRole() { }
        public AclRole(string value) { Value = value; }
        public string Value { get; set; }
    }

    public class AclScope
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class AclEntry : AtomEntry
    {
        public AclRole Role { get; set; }
        public AclScope Scope { get; set; }

        internal override void Read(XElement x)
        {
            base.Read(x);
            Role = new AclRole((string)x.Element("role"));
            var s = x.Element("scope");
            Scope = s == null ? null : new AclScope { Type = (string)s.Attribute("type"), Value = (string)s.Attribute("value") };
        }

        internal override XElement Write()
        {
            XElement x = base.Write();
            if (Role != null) x.Add(new XElement("role", Role.Value));
            if (Scope != null) x.Add(new XElement("scope", new XAttribute("type", Scope.Type ?? "user"), new XAttribute("value", Scope.Value ?? "")));
            return x;
        }
    }

    public class AclFeed : AtomFeed
    {
        public AclFeed(Uri uriBase, IService iService) : base(uriBase, iService) { }
        internal override AtomEntry CreateFeedEntry() { return new AclEntry(); }
    }
}
