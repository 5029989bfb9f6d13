// Stands in for Google's GData servers (Docs list, Sites, ACL and Contacts feeds), which cannot be
// reached here: a local store in the folder named by the environment variable SOLVATRA_GDATA_STORE
// (default $HOME/.solvatra-gdata). One sub-folder per account (its name is the user name; an
// optional "password" file inside must match). Each entry is an XML file <key>.xml with its media
// in <key>.bin. Requests are resolved from their URL as given: the first path segment naming a
// stored entry ("<kind>%3A<key>") is the target, the segments after it the sub-resource
// (contents, acl, content, user/<email>); with no such segment the URL is a feed of the entries
// created under the same feed address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Google.GData.Client;

namespace Google.GData.Client
{
    internal class GDataStore
    {
        private readonly string user;
        private readonly string dir;

        internal GDataStore(GDataCredentials credentials)
        {
            if (credentials == null || string.IsNullOrEmpty(credentials.Username))
                throw new InvalidCredentialsException("Invalid credentials: no user name");
            string root = Environment.GetEnvironmentVariable("SOLVATRA_GDATA_STORE");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath(), ".solvatra-gdata");
            user = credentials.Username;
            dir = Path.Combine(root, user);
            string pwd = Path.Combine(dir, "password");
            // An account folder with no password file accepts any password, and a folder's mere
            // presence is the only account check; the real service always checks the password
            // against the account.
            if (!Directory.Exists(dir) || (File.Exists(pwd) && File.ReadAllText(pwd).Trim() != (credentials.Password ?? "")))
                throw new InvalidCredentialsException("Invalid credentials: (401) Unauthorized for " + user);
        }

        // ---- request parsing ----
        internal class Req
        {
            public string Base = "";
            public string Key;
            public List<string> Suffix = new List<string>();
            public List<string> Categories = new List<string>();
            public Dictionary<string, string> Query = new Dictionary<string, string>();
            public string Q(string name) { string v; return Query.TryGetValue(name, out v) ? v : null; }
        }

        internal Req Parse(string url)
        {
            var r = new Req();
            string s = url;
            int i = s.IndexOf('#');
            if (i >= 0) s = s.Substring(0, i);
            i = s.IndexOf('?');
            if (i >= 0)
            {
                foreach (string p in s.Substring(i + 1).Split('&').Where(p => p.Length > 0))
                {
                    int e = p.IndexOf('=');
                    string k = Uri.UnescapeDataString(e < 0 ? p : p.Substring(0, e));
                    r.Query[k] = e < 0 ? "" : Uri.UnescapeDataString(p.Substring(e + 1).Replace('+', ' '));
                }
                s = s.Substring(0, i);
            }
            string[] segs = s.Split('/');
            int end = segs.Length;
            for (int n = 0; n < segs.Length; n++)
            {
                string key = KeyOf(segs[n]);
                if (key != null && (key == "root" || File.Exists(EntryFile(key))))
                {
                    r.Key = key;
                    end = n;
                    r.Suffix.AddRange(segs.Skip(n + 1).Where(x => x.Length > 0).Select(Uri.UnescapeDataString));
                    break;
                }
                if (segs[n] == "-")
                {
                    end = n;
                    r.Categories.AddRange(segs.Skip(n + 1).Where(x => x.Length > 0).Select(Uri.UnescapeDataString));
                    break;
                }
            }
            string b = string.Join("/", segs.Take(end)).TrimEnd('/');
            int h = b.LastIndexOf("://", StringComparison.Ordinal);
            r.Base = h < 0 ? b : b.Substring(h + 3);
            return r;
        }

        private static string KeyOf(string seg)
        {
            string u = Uri.UnescapeDataString(seg);
            int c = u.LastIndexOf(':');
            if (c <= 0 || c == u.Length - 1 || u.Contains("/")) return null;
            return u.Substring(c + 1);
        }

        private string EntryFile(string key) { return Path.Combine(dir, key + ".xml"); }
        private string MediaFile(string key) { return Path.Combine(dir, key + ".bin"); }

        internal XElement Load(string key)
        {
            if (key == null || !File.Exists(EntryFile(key)))
                throw new GDataRequestException("Execution of request failed: The remote server returned an error: (404) Not Found.");
            return XElement.Load(EntryFile(key));
        }

        private void Save(XElement e)
        {
            File.WriteAllText(EntryFile((string)e.Attribute("key")), e.ToString());
        }

        private IEnumerable<XElement> All()
        {
            return Directory.GetFiles(dir, "*.xml").Select(f => XElement.Load(f));
        }

        // ---- entry rendering ----
        internal string IdOf(XElement e)
        {
            return "https://" + (string)e.Attribute("base") + "/" + (string)e.Attribute("kind") + "%3A" + (string)e.Attribute("key");
        }

        /// <summary>The entry's page for a browser: a Docs list entry's page on the Docs site, else the entry's address with /view.</summary>
        private string PageOf(XElement e)
        {
            string b = (string)e.Attribute("base");
            return b.StartsWith("docs.google.com/feeds/", StringComparison.OrdinalIgnoreCase)
                ? "https://docs.google.com/" + (string)e.Attribute("kind") + "/d/" + (string)e.Attribute("key")
                : IdOf(e) + "/view";
        }

        private string Role(XElement e)
        {
            var acl = e.Elements("acl").FirstOrDefault(a => (string)a.Attribute("scope") == user);
            return acl == null ? null : (string)acl.Attribute("role");
        }

        /// <summary>Renders a stored entry in the wire form AtomEntry reads.</summary>
        internal XElement Render(XElement e)
        {
            string id = IdOf(e);
            var x = new XElement("entry",
                new XElement("id", id),
                new XElement("etag", (string)e.Attribute("etag")),
                new XElement("updated", (string)e.Attribute("updated")),
                e.Attribute("lastViewed") == null ? null : new XElement("lastViewed", (string)e.Attribute("lastViewed")),
                e.Elements().Where(c => c.Name != "acl" && c.Name != "parent"));
            x.Add(new XElement("link", new XAttribute("rel", "self"), new XAttribute("href", id)));
            x.Add(new XElement("link", new XAttribute("rel", "alternate"), new XAttribute("href", PageOf(e))));
            string role = Role(e);
            if (role == "owner" || role == "writer")
                x.Add(new XElement("link", new XAttribute("rel", "edit"), new XAttribute("href", id)));
            x.Add(new XElement("link", new XAttribute("rel", "http://schemas.google.com/acl/2007#accessControlList"), new XAttribute("href", id + "/acl")));
            foreach (var p in e.Elements("parent"))
            {
                if (!File.Exists(EntryFile((string)p.Attribute("key")))) continue;
                x.Add(new XElement("link", new XAttribute("rel", (string)p.Attribute("rel")), new XAttribute("href", IdOf(Load((string)p.Attribute("key"))))));
            }
            if (File.Exists(MediaFile((string)e.Attribute("key"))))
                x.Add(new XElement("content", new XAttribute("type", (string)e.Attribute("mime") ?? "application/octet-stream"), new XAttribute("src", id + "/content")));
            return x;
        }

        private XElement RenderAcl(XElement e, XElement acl)
        {
            string id = IdOf(e) + "/acl/user%3A" + (string)acl.Attribute("scope");
            return new XElement("entry", new XElement("id", id), new XElement("title", (string)acl.Attribute("scope")),
                new XElement("category", new XAttribute("scheme", "http://schemas.google.com/g/2005#kind"), new XAttribute("term", "http://schemas.google.com/acl/2007#accessRule")),
                new XElement("link", new XAttribute("rel", "edit"), new XAttribute("href", id)),
                new XElement("role", (string)acl.Attribute("role")),
                new XElement("scope", new XAttribute("type", (string)acl.Attribute("type") ?? "user"), new XAttribute("value", (string)acl.Attribute("scope"))));
        }

        internal static Stream ToStream(XElement x)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(x.ToString()));
        }

        // ---- reads ----
        internal Stream Get(string url)
        {
            Req r = Parse(url);
            if (r.Key != null && r.Key != "root")
            {
                XElement e = Load(r.Key);
                string sub = r.Suffix.FirstOrDefault();
                if (sub == null)
                    return ToStream(new XElement("feed", Render(e)));
                if (sub == "content")
                {
                    if (!File.Exists(MediaFile(r.Key)))
                        throw new GDataRequestException("Execution of request failed: The remote server returned an error: (404) Not Found.");
                    e.SetAttributeValue("lastViewed", DateTime.UtcNow.ToString("o"));
                    Save(e);
                    return new MemoryStream(File.ReadAllBytes(MediaFile(r.Key)));
                }
                if (sub == "acl")
                    return ToStream(new XElement("feed", e.Elements("acl").Select(a => RenderAcl(e, a))));
                if (sub == "contents")
                    return ToStream(new XElement("feed", Filter(All().Where(c => c.Elements("parent").Any(p => (string)p.Attribute("key") == r.Key)), r, true).Select(Render)));
                throw new GDataRequestException("Execution of request failed: The remote server returned an error: (400) Bad Request: " + sub);
            }
            IEnumerable<XElement> items;
            if (r.Key == "root")
                items = Filter(All().Where(c => !c.Elements("parent").Any() && ((string)c.Attribute("base")).Equals(r.Base, StringComparison.OrdinalIgnoreCase)), r, true);
            else
            {
                items = All().Where(c => ((string)c.Attribute("base")).Equals(r.Base, StringComparison.OrdinalIgnoreCase));
                string parent = r.Q("parent");
                if (!string.IsNullOrEmpty(parent))
                {
                    string pk = KeyOf(parent.Split('/').Last());
                    items = items.Where(c => c.Elements("parent").Any(p => (string)p.Attribute("key") == pk));
                }
                items = Filter(items, r, r.Categories.Count > 0 || r.Q("showfolders") == "true");
            }
            return ToStream(new XElement("feed", items.Select(Render)));
        }

        private IEnumerable<XElement> Filter(IEnumerable<XElement> items, Req r, bool showFolders)
        {
            if (!showFolders)
                items = items.Where(c => (string)c.Attribute("kind") != "folder");
            foreach (string cat in r.Categories)
                items = items.Where(c => c.Elements("category").Any(k => (string)k.Attribute("label") == cat || ((string)k.Attribute("term") ?? "").EndsWith("#" + cat)));
            string title = r.Q("title");
            if (title != null)
                items = items.Where(c => r.Q("title-exact") == "true" ? (string)c.Element("title") == title
                    : ((string)c.Element("title") ?? "").IndexOf(title, StringComparison.OrdinalIgnoreCase) >= 0);
            string q = r.Q("q");
            if (!string.IsNullOrEmpty(q))
                items = items.Where(c => q.Split(' ').Where(w => w.Length > 0).All(w =>
                    ((string)c.Element("title") ?? "").IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0
                    || (File.Exists(MediaFile((string)c.Attribute("key"))) && File.ReadAllText(MediaFile((string)c.Attribute("key"))).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)));
            DateTime min;
            if (DateTime.TryParse(r.Q("updated-min"), null, System.Globalization.DateTimeStyles.RoundtripKind, out min))
                items = items.Where(c => DateTime.Parse((string)c.Attribute("updated"), null, System.Globalization.DateTimeStyles.RoundtripKind) >= min);
            string group = r.Q("group");
            if (group != null)
                items = items.Where(c => c.Elements("groupMembershipInfo").Any(g => (string)g.Attribute("href") == group));
            if (r.Q("showdeleted") != "true")
                items = items.Where(c => c.Element("deleted") == null);
            return items.OrderBy(c => (string)c.Element("title")).ToList();
        }

        // ---- writes ----
        private static readonly string[] Kinds = { "document", "spreadsheet", "presentation", "folder", "file", "pdf", "contact", "group", "site" };

        private static string KindOf(XElement entry, string fallback)
        {
            foreach (var c in entry.Elements("category"))
            {
                string term = (string)c.Attribute("term") ?? "";
                string k = term.Substring(term.LastIndexOf('#') + 1).ToLowerInvariant();
                if (Kinds.Contains(k) || ((string)c.Attribute("scheme") ?? "").EndsWith("#kind"))
                    return new string(k.Where(char.IsLetterOrDigit).ToArray());
            }
            return fallback;
        }

        private void Touch(XElement e)
        {
            e.SetAttributeValue("updated", DateTime.UtcNow.ToString("o"));
            e.SetAttributeValue("etag", "\"" + Guid.NewGuid().ToString("N").Substring(0, 12) + "\"");
        }

        private XElement NewEntry(Req r, XElement wire, string kind)
        {
            string key = Guid.NewGuid().ToString("N").Substring(0, 16);
            var e = new XElement("entry", new XAttribute("key", key), new XAttribute("base", r.Base), new XAttribute("kind", kind),
                wire == null ? null : wire.Elements().Where(c => c.Name != "id" && c.Name != "link" && c.Name != "updated" && c.Name != "etag" && c.Name != "content" && c.Name != "author"));
            e.Add(new XElement("author", new XElement("name", user), new XElement("email", user)));
            e.Add(new XElement("acl", new XAttribute("role", "owner"), new XAttribute("type", "user"), new XAttribute("scope", user)));
            if (wire != null && wire.Element("content") != null && wire.Element("content").Attribute("src") == null)
                e.Add(new XElement(wire.Element("content")));
            if (r.Key != null && r.Key != "root" && r.Suffix.FirstOrDefault() == "contents")
                e.Add(new XElement("parent", new XAttribute("rel", "http://schemas.google.com/docs/2007#parent"), new XAttribute("key", r.Key)));
            if (wire != null)
                foreach (var l in wire.Elements("link").Where(l => ((string)l.Attribute("rel") ?? "").EndsWith("#parent")))
                {
                    string pk = KeyOf(((string)l.Attribute("href") ?? "").Split('/').Last());
                    if (pk != null && File.Exists(EntryFile(pk)))
                        e.Add(new XElement("parent", new XAttribute("rel", (string)l.Attribute("rel")), new XAttribute("key", pk)));
                }
            Touch(e);
            return e;
        }

        /// <summary>POST of an Atom entry: a new entry, or (an existing entry's id into a folder's contents) a move into that folder.</summary>
        internal XElement Post(string url, XElement wire)
        {
            Req r = Parse(url);
            string existing = wire.Element("id") == null ? null : KeyOf(((string)wire.Element("id")).Split('/').Last());
            if (r.Key != null && r.Suffix.FirstOrDefault() == "contents" && existing != null && File.Exists(EntryFile(existing)))
            {
                XElement e = Load(existing);
                if (r.Key == "root")
                    e.Elements("parent").Where(p => ((string)p.Attribute("rel")).StartsWith("http://schemas.google.com/docs/")).Remove();
                else if (!e.Elements("parent").Any(p => (string)p.Attribute("key") == r.Key))
                    e.Add(new XElement("parent", new XAttribute("rel", "http://schemas.google.com/docs/2007#parent"), new XAttribute("key", r.Key)));
                Touch(e);
                Save(e);
                return Render(e);
            }
            if (r.Key != null && r.Key != "root" && r.Suffix.FirstOrDefault() == "acl")
                return SetAcl(Load(r.Key), wire);
            var created = NewEntry(r, wire, KindOf(wire, "entry"));
            Save(created);
            return Render(created);
        }

        private XElement SetAcl(XElement e, XElement wire)
        {
            string scope = (string)wire.Element("scope").Attribute("value");
            e.Elements("acl").Where(a => (string)a.Attribute("scope") == scope).Remove();
            e.Add(new XElement("acl", new XAttribute("role", (string)wire.Element("role")), new XAttribute("type", (string)wire.Element("scope").Attribute("type") ?? "user"), new XAttribute("scope", scope)));
            Save(e);
            return RenderAcl(e, e.Elements("acl").Last());
        }

        /// <summary>POST of media: a new entry with the bytes as its content.</summary>
        internal XElement PostMedia(string url, Stream data, string contentType, string slug)
        {
            Req r = Parse(url);
            string kind = "file";
            if (r.Q("convert") != "false")
            {
                string ct = contentType ?? "";
                kind = ct.Contains("word") || ct.Contains("msword") || ct.StartsWith("text/") ? "document"
                    : ct.Contains("excel") || ct.Contains("sheet") ? "spreadsheet"
                    : ct.Contains("powerpoint") || ct.Contains("presentation") ? "presentation" : "file";
            }
            var wire = new XElement("entry", new XElement("title", slug),
                new XElement("category", new XAttribute("scheme", "http://schemas.google.com/g/2005#kind"), new XAttribute("term", "http://schemas.google.com/docs/2007#" + kind), new XAttribute("label", kind)));
            var e = NewEntry(r, wire, kind);
            e.SetAttributeValue("mime", contentType);
            WriteMedia((string)e.Attribute("key"), data);
            Save(e);
            return Render(e);
        }

        private void WriteMedia(string key, Stream data)
        {
            using (var f = File.Create(MediaFile(key)))
                data.CopyTo(f);
        }

        /// <summary>PUT of media: new content for the entry the URL names.</summary>
        internal XElement PutMedia(string url, Stream data, string contentType, string slug, string ifMatch)
        {
            Req r = Parse(url);
            XElement e = Load(r.Key);
            CheckWrite(e, ifMatch);
            WriteMedia(r.Key, data);
            if (contentType != null) e.SetAttributeValue("mime", contentType);
            Touch(e);
            Save(e);
            return Render(e);
        }

        private void CheckWrite(XElement e, string ifMatch)
        {
            string role = Role(e);
            if (role != "owner" && role != "writer")
                throw new GDataForbiddenException("Execution of request failed: The remote server returned an error: (403) Forbidden.", null);
            if (!string.IsNullOrEmpty(ifMatch) && ifMatch != "*" && ifMatch != (string)e.Attribute("etag"))
                throw new GDataRequestException("Execution of request failed: The remote server returned an error: (412) Precondition Failed.");
        }

        /// <summary>PUT of an Atom entry: the entry's fields, or an access rule (URL ending in user/&lt;email&gt; or acl/...).</summary>
        internal XElement Put(string url, XElement wire, string ifMatch)
        {
            Req r = Parse(url);
            XElement e = Load(r.Key);
            if (wire.Element("role") != null)
                return SetAcl(e, wire);
            CheckWrite(e, ifMatch ?? (string)wire.Element("etag"));
            e.Elements().Where(c => c.Name != "acl" && c.Name != "author" && c.Name != "parent").Remove();
            e.Add(wire.Elements().Where(c => c.Name != "id" && c.Name != "link" && c.Name != "updated" && c.Name != "etag" && c.Name != "author" && !(c.Name == "content" && c.Attribute("src") != null)));
            e.Elements("parent").Remove();
            foreach (var l in wire.Elements("link").Where(l => ((string)l.Attribute("rel") ?? "").EndsWith("#parent")))
            {
                string pk = KeyOf(((string)l.Attribute("href") ?? "").Split('/').Last());
                if (pk != null && File.Exists(EntryFile(pk)))
                    e.Add(new XElement("parent", new XAttribute("rel", (string)l.Attribute("rel")), new XAttribute("key", pk)));
            }
            Touch(e);
            Save(e);
            return Render(e);
        }

        /// <summary>DELETE: an entry (with its media and children's links), a folder membership (contents/&lt;entry&gt;) or an access rule.</summary>
        internal void Delete(string url, string ifMatch)
        {
            Req r = Parse(url);
            XElement e = Load(r.Key);
            string sub = r.Suffix.FirstOrDefault();
            if (sub == "contents" && r.Suffix.Count > 1)
            {
                string member = KeyOf(r.Suffix.Last());
                XElement m = Load(member);
                m.Elements("parent").Where(p => (string)p.Attribute("key") == r.Key).Remove();
                Save(m);
                return;
            }
            if (sub == "acl" || sub == "user")
            {
                string scope = r.Suffix.Last();
                scope = scope.Substring(scope.IndexOf(':') + 1);
                if (!e.Elements("acl").Any(a => (string)a.Attribute("scope") == scope))
                    throw new GDataRequestException("Execution of request failed: The remote server returned an error: (404) Not Found.");
                e.Elements("acl").Where(a => (string)a.Attribute("scope") == scope).Remove();
                Save(e);
                return;
            }
            if (sub != null)
                throw new GDataRequestException("Execution of request failed: The remote server returned an error: (400) Bad Request: " + sub);
            CheckWrite(e, ifMatch);
            File.Delete(EntryFile(r.Key));
            if (File.Exists(MediaFile(r.Key))) File.Delete(MediaFile(r.Key));
        }
    }
}
