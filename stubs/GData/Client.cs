// Stands in for the Google GData .NET client (Google.GData.Client), which cannot be had here: the
// members the product calls, doing the real requests against the local store (LocalStore.cs)
// instead of Google's servers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Google.GData.Client
{
    public class GDataCredentials
    {
        public GDataCredentials(string username, string password) { Username = username; Password = password; }
        public string Username { get; private set; }
        public string Password { get; private set; }
    }

    public class RequestSettings
    {
        /// <summary>
        /// AutoPaging and PageSize are only kept in this stub; the real client uses AutoPaging to
        /// fetch further pages as entries are read.
        /// </summary>
        public RequestSettings(string applicationName, GDataCredentials credentials) { Application = applicationName; Credentials = credentials; }
        public string Application { get; private set; }
        public GDataCredentials Credentials { get; private set; }
        public bool AutoPaging { get; set; }
        public int PageSize { get; set; }
    }

    public interface IService { }
    public interface IGDataRequestFactory { }

    public class GDataRequestFactory : IGDataRequestFactory
    {
        /// <summary>
        /// The user agent is ignored and Proxy is only kept in this stub, since no web request is
        /// made; the real factory sends the user agent and routes its requests through Proxy.
        /// </summary>
        public GDataRequestFactory(string userAgent) { CustomHeaders = new List<string>(); }
        public List<string> CustomHeaders { get; private set; }
        public IWebProxy Proxy { get; set; }

        internal string Header(string name)
        {
            var h = CustomHeaders.LastOrDefault(x => x.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase));
            return h == null ? null : h.Substring(name.Length + 1).Trim();
        }
    }

    public enum GDataRequestType { Query, Insert, Update, Delete, Batch }
    public enum AlternativeFormat { Atom }

    public class Service : IService
    {
        private GDataStore store;

        public Service() : this("GData") { }
        public Service(string applicationName) { RequestFactory = new GDataRequestFactory(applicationName); }
        /// <summary>
        /// The service name is ignored in this stub; the real client uses it when signing in.
        /// </summary>
        public Service(string serviceName, string applicationName) : this(applicationName) { }

        public GDataCredentials Credentials { get; set; }
        public IGDataRequestFactory RequestFactory { get; set; }
        /// <summary>
        /// ProtocolMajor and ProtocolMinor are only kept in this stub; the real service sends them
        /// as the GData-Version header of each request.
        /// </summary>
        public int ProtocolMajor { get; set; }
        public int ProtocolMinor { get; set; }

        internal GDataStore Store
        {
            get { return store ?? (store = new GDataStore(Credentials)); }
        }

        private string Header(string name)
        {
            var f = RequestFactory as GDataRequestFactory;
            return f == null ? null : f.Header(name);
        }

        internal virtual AtomEntry CreateEntry() { return new AtomEntry(); }
        internal virtual AtomFeed CreateFeed(Uri uri) { return new AtomFeed(uri, this); }

        internal AtomEntry ReadEntry(XElement x)
        {
            return ReadEntry(x, CreateEntry());
        }

        /// <summary>The reply to a typed call as the type sent, where the service's own entry type is another (an access rule to the Docs list).</summary>
        private TEntry ReadAs<TEntry>(XElement x, TEntry sent) where TEntry : AtomEntry
        {
            AtomEntry e = CreateEntry();
            return (TEntry)ReadEntry(x, e is TEntry ? e : (AtomEntry)Activator.CreateInstance(sent.GetType()));
        }

        private AtomEntry ReadEntry(XElement x, AtomEntry e)
        {
            e.Read(x);
            e.Service = this;
            return e;
        }

        public Stream Query(Uri queryUri) { return Store.Get(queryUri.OriginalString); }

        public AtomFeed Query(FeedQuery feedQuery)
        {
            AtomFeed feed = CreateFeed(feedQuery.Uri);
            feed.Parse(Query(feedQuery.Uri), AlternativeFormat.Atom);
            return feed;
        }

        public Stream EntrySend(Uri feedUri, AtomEntry baseEntry, GDataRequestType type)
        {
            XElement x = type == GDataRequestType.Update
                ? Store.Put(feedUri.OriginalString, baseEntry.Write(), Header("If-Match") ?? baseEntry.Etag)
                : Store.Post(feedUri.OriginalString, baseEntry.Write());
            return GDataStore.ToStream(SendMedia(baseEntry, x));
        }

        public TEntry Insert<TEntry>(Uri feedUri, TEntry entry) where TEntry : AtomEntry
        {
            return ReadAs(Store.Post(feedUri.OriginalString, entry.Write()), entry);
        }

        public AtomEntry Insert(Uri uriTarget, Stream input, string contentType, string slugHeader)
        {
            return ReadEntry(Store.PostMedia(uriTarget.OriginalString, input, contentType, slugHeader));
        }

        public AtomEntry Update(Uri uriTarget, Stream input, string contentType, string slugHeader)
        {
            return ReadEntry(Store.PutMedia(uriTarget.OriginalString, input, contentType, slugHeader, Header("If-Match")));
        }

        public TEntry Update<TEntry>(TEntry entry) where TEntry : AtomEntry
        {
            return ReadAs(SendMedia(entry, Store.Put(entry.EditUri.Content, entry.Write(), entry.Etag ?? Header("If-Match"))), entry);
        }

        private XElement SendMedia(AtomEntry entry, XElement stored)
        {
            var media = entry is AbstractEntry ? ((AbstractEntry)entry).MediaSource : null;
            if (media == null)
                return stored;
            using (Stream data = media.GetDataStream())
                return Store.PutMedia((string)stored.Element("id"), data, media.ContentType, media.Name, null);
        }

        public AtomEntry Update(AtomEntry entry) { return Update<AtomEntry>(entry); }

        public AtomEntry Get(string uri)
        {
            AtomFeed feed = CreateFeed(new Uri(uri));
            feed.Parse(Query(new Uri(uri)), AlternativeFormat.Atom);
            return feed.Entries.FirstOrDefault();
        }

        public void Delete(Uri uriTarget) { Store.Delete(uriTarget.OriginalString, Header("If-Match")); }
        public void Delete(Uri uriTarget, string eTag) { Store.Delete(uriTarget.OriginalString, eTag); }
    }

    public class MediaService : Service
    {
        public MediaService() { }
        public MediaService(string applicationName) : base(applicationName) { }
        public MediaService(string serviceName, string applicationName) : base(serviceName, applicationName) { }
    }

    public class FeedQuery
    {
        public FeedQuery() { }
        public FeedQuery(string baseUri) { Uri = new Uri(baseUri); }
        public virtual Uri Uri { get; set; }
        /// <summary>
        /// NumberToRetrieve is only kept in this stub and never becomes part of Uri, unlike the
        /// real FeedQuery, whose Uri carries it as the max-results parameter.
        /// </summary>
        public int NumberToRetrieve { get; set; }
    }

    public class AtomUri
    {
        public AtomUri(string uri) { Content = uri; }
        public AtomUri(Uri uri) { Content = uri == null ? null : uri.OriginalString; }
        public string Content { get; set; }
        public override string ToString() { return Content; }
        public override bool Equals(object obj)
        {
            return obj != null && Content == (obj is AtomUri ? ((AtomUri)obj).Content : obj.ToString());
        }
        public override int GetHashCode() { return Content == null ? 0 : Content.GetHashCode(); }
        public static bool operator ==(AtomUri a, AtomUri b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(AtomUri a, AtomUri b) { return !(a == b); }
    }

    public class AtomId : AtomUri
    {
        public AtomId(string uri) : base(uri) { }
        public string AbsoluteUri { get { return Content; } }
    }

    public enum AtomTextConstructElementType { Title, Summary, Rights, Subtitle }

    public class AtomTextConstruct
    {
        public AtomTextConstruct() { }
        /// <summary>
        /// The element type is ignored in this stub; only the text is kept.
        /// </summary>
        public AtomTextConstruct(AtomTextConstructElementType type, string text) { Text = text; }
        public string Text { get; set; }
    }

    public class AtomCategory
    {
        public AtomCategory(string term, AtomUri scheme) { Term = term; Scheme = scheme; }
        public string Term { get; set; }
        public AtomUri Scheme { get; set; }
        public string Label { get; set; }
    }

    public class AtomLink
    {
        public AtomLink() { }
        public AtomLink(string type, string rel) { Type = type; Rel = rel; }
        public string Rel { get; set; }
        public string Type { get; set; }
        public AtomUri HRef { get; set; }
    }

    public class AtomPerson
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class AtomContent
    {
        public string Type { get; set; }
        public string Content { get; set; }
        public AtomUri Src { get; set; }
    }

    public class AtomCollectionBase<T> : List<T> { }
    public class AtomEntryCollection : AtomCollectionBase<AtomEntry> { }

    public class AtomEntry
    {
        public AtomEntry()
        {
            Categories = new AtomCollectionBase<AtomCategory>();
            Links = new AtomCollectionBase<AtomLink>();
            Authors = new AtomCollectionBase<AtomPerson>();
            Content = new AtomContent();
            ExtensionElements = new List<IExtensionElementFactory>();
        }

        /// <summary>Extra elements of the entry, sent and read as they are.</summary>
        public List<IExtensionElementFactory> ExtensionElements { get; private set; }

        public AtomId Id { get; set; }
        public AtomTextConstruct Title { get; set; }
        public AtomTextConstruct Summary { get; set; }
        public AtomCollectionBase<AtomCategory> Categories { get; private set; }
        public AtomCollectionBase<AtomLink> Links { get; private set; }
        public AtomCollectionBase<AtomPerson> Authors { get; private set; }
        public AtomContent Content { get; set; }
        public DateTime Updated { get; set; }
        public string Etag { get; set; }
        public IService Service { get; set; }

        public AtomUri EditUri { get { return Link("edit"); } set { SetLink("edit", value); } }
        public AtomUri SelfUri { get { return Link("self"); } set { SetLink("self", value); } }
        public AtomUri AlternateUri { get { return Link("alternate"); } set { SetLink("alternate", value); } }

        private AtomUri Link(string rel)
        {
            var l = Links.FirstOrDefault(x => x.Rel == rel);
            return l == null ? null : l.HRef;
        }

        private void SetLink(string rel, AtomUri value)
        {
            Links.RemoveAll(x => x.Rel == rel);
            if (value != null) Links.Add(new AtomLink(null, rel) { HRef = value });
        }

        /// <summary>Sends this entry's changes to its edit address.</summary>
        public AtomEntry Update() { return ((Service)Service).Update(this); }

        internal virtual void Read(XElement x)
        {
            Id = x.Element("id") == null ? null : new AtomId((string)x.Element("id"));
            Title = new AtomTextConstruct(AtomTextConstructElementType.Title, (string)x.Element("title"));
            Summary = x.Element("summary") == null ? null : new AtomTextConstruct(AtomTextConstructElementType.Summary, (string)x.Element("summary"));
            Etag = (string)x.Element("etag");
            DateTime u;
            if (DateTime.TryParse((string)x.Element("updated"), null, System.Globalization.DateTimeStyles.RoundtripKind, out u)) Updated = u.ToLocalTime();
            foreach (var c in x.Elements("category"))
                Categories.Add(new AtomCategory((string)c.Attribute("term"), new AtomUri((string)c.Attribute("scheme"))) { Label = (string)c.Attribute("label") });
            foreach (var l in x.Elements("link"))
                Links.Add(new AtomLink((string)l.Attribute("type"), (string)l.Attribute("rel")) { HRef = new AtomUri((string)l.Attribute("href")) });
            foreach (var a in x.Elements("author"))
                Authors.Add(new AtomPerson { Name = (string)a.Element("name"), Email = (string)a.Element("email") });
            foreach (var ext in x.Elements("ext"))
                ExtensionElements.Add(new Google.GData.Extensions.XmlExtension(ext.Elements().First()));
            var ct = x.Element("content");
            if (ct != null)
                Content = new AtomContent { Type = (string)ct.Attribute("type"), Content = ct.Value, Src = ct.Attribute("src") == null ? null : new AtomUri((string)ct.Attribute("src")) };
        }

        internal virtual XElement Write()
        {
            var x = new XElement("entry");
            if (Id != null) x.Add(new XElement("id", Id.Content));
            if (Title != null) x.Add(new XElement("title", Title.Text));
            if (Summary != null) x.Add(new XElement("summary", Summary.Text));
            if (Etag != null) x.Add(new XElement("etag", Etag));
            foreach (var c in Categories)
                x.Add(new XElement("category", new XAttribute("term", c.Term ?? ""), c.Scheme == null ? null : new XAttribute("scheme", c.Scheme.Content ?? ""), c.Label == null ? null : new XAttribute("label", c.Label)));
            foreach (var l in Links.Where(l => l.HRef != null))
                x.Add(new XElement("link", new XAttribute("rel", l.Rel ?? ""), new XAttribute("href", l.HRef.Content ?? ""), l.Type == null ? null : new XAttribute("type", l.Type)));
            foreach (var a in Authors)
                x.Add(new XElement("author", new XElement("name", a.Name), new XElement("email", a.Email)));
            foreach (var ext in ExtensionElements)
                x.Add(new XElement("ext", ext.ToXElement()));
            if (Content != null && (Content.Content != null || Content.Src != null))
                x.Add(new XElement("content", Content.Type == null ? null : new XAttribute("type", Content.Type), Content.Src == null ? null : new XAttribute("src", Content.Src.Content), Content.Content));
            return x;
        }
    }

    public interface IExtensionElementFactory
    {
        XElement ToXElement();
    }

    /// <summary>An entry that may carry media (a file) as its content.</summary>
    public class AbstractEntry : AtomEntry
    {
        public MediaFileSource MediaSource { get; set; }
    }

    public class MediaFileSource
    {
        private readonly string path;
        private readonly Stream stream;

        public MediaFileSource(string fileName, string contentType)
        {
            path = fileName;
            Name = Path.GetFileName(fileName);
            ContentType = contentType;
        }

        public MediaFileSource(Stream data, string fileName, string contentType)
        {
            stream = data;
            Name = fileName;
            ContentType = contentType;
        }

        public string Name { get; set; }
        public string ContentType { get; set; }

        public Stream GetDataStream() { return stream ?? File.OpenRead(path); }
    }

    public class AtomFeed
    {
        private readonly IService service;

        /// <summary>
        /// The base address is ignored in this stub; the real feed keeps it as its base URI.
        /// </summary>
        public AtomFeed(Uri uriBase, IService iService)
        {
            service = iService;
            Entries = new AtomEntryCollection();
        }

        public AtomEntryCollection Entries { get; private set; }

        /// <summary>The address of the next page; the store answers every query in one page.</summary>
        public string NextChunk { get; set; }

        internal virtual AtomEntry CreateFeedEntry()
        {
            return service is Service ? ((Service)service).CreateEntry() : new AtomEntry();
        }

        /// <summary>
        /// This stub reads the store's own element names without the Atom namespace, and a reply
        /// that is a single entry becomes a one-entry feed; the real Parse reads Atom XML with its
        /// namespaces.
        /// </summary>
        public void Parse(Stream stream, AlternativeFormat format)
        {
            XElement x;
            using (var reader = new StreamReader(stream))
                x = XElement.Parse(reader.ReadToEnd());
            foreach (var e in x.Name == "entry" ? new[] { x } : x.Elements("entry"))
            {
                AtomEntry entry = CreateFeedEntry();
                entry.Read(e);
                entry.Service = service;
                Entries.Add(entry);
            }
        }
    }

    /// <summary>Base of the typed entries the request objects hand out.</summary>
    public class Entry
    {
        public AtomEntry AtomEntry { get; set; }
        public string Id { get { return AtomEntry.Id == null ? null : AtomEntry.Id.AbsoluteUri; } }
        public string Title { get { return AtomEntry.Title == null ? null : AtomEntry.Title.Text; } }
        public DateTime Updated { get { return AtomEntry.Updated; } }
        public virtual bool Deleted { get { return false; } }
    }

    public class Feed<T> where T : Entry, new()
    {
        internal Feed(AtomFeed feed)
        {
            AtomFeed = feed;
        }

        public AtomFeed AtomFeed { get; private set; }

        public IEnumerable<T> Entries
        {
            get { return AtomFeed.Entries.Select(e => new T { AtomEntry = e }).ToList(); }
        }
    }

    public class FeedRequest<T> where T : Service
    {
        public FeedRequest(RequestSettings settings, string applicationName)
        {
            Settings = settings;
            Service = (T)Activator.CreateInstance(typeof(T));
            Service.Credentials = settings.Credentials;
        }

        public FeedRequest(RequestSettings settings) : this(settings, settings.Application) { }

        public RequestSettings Settings { get; private set; }
        public T Service { get; set; }

        public Feed<Y> Get<Y>(Uri uri) where Y : Entry, new()
        {
            return new Feed<Y>(Service.Query(new FeedQuery { Uri = uri }));
        }

        public Feed<Y> Get<Y>(FeedQuery query) where Y : Entry, new()
        {
            return new Feed<Y>(Service.Query(query));
        }

        public void Delete<Y>(Y entry) where Y : Entry, new()
        {
            AtomUri target = entry.AtomEntry.EditUri ?? entry.AtomEntry.SelfUri;
            Service.Delete(new Uri(target.Content), entry.AtomEntry.Etag);
        }
    }

    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message) : base(message) { }
        public GDataRequestException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// ResponseString is only the message in this stub, and Response is always null, unlike the
        /// real exception, which carries the server's response and its body.
        /// </summary>
        public string ResponseString { get { return Message; } }
        public WebResponse Response { get { return null; } }
    }

    public class GDataForbiddenException : GDataRequestException
    {
        /// <summary>
        /// The response argument is dropped in this stub, and a null message becomes a fixed text.
        /// </summary>
        public GDataForbiddenException(string message, WebResponse response) : base(message ?? "(403) Forbidden") { }
    }

    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message) { }
    }

    public class InvalidCredentialsException : AuthenticationException
    {
        public InvalidCredentialsException(string message) : base(message) { }
    }

    public class CaptchaRequiredException : AuthenticationException
    {
        public CaptchaRequiredException(string message) : base(message) { }
    }

    public class AccountDeletedException : AuthenticationException
    {
        public AccountDeletedException(string message) : base(message) { }
    }

    public class AccountDisabledException : AuthenticationException
    {
        public AccountDisabledException(string message) : base(message) { }
    }

    public class ServiceUnavailableException : AuthenticationException
    {
        public ServiceUnavailableException(string message) : base(message) { }
    }
}
