// The VelnoDor REST API v3.0 calls of the stand-in server (see Program.cs): one signed-in user's
// request against the store, answered in the XML that 001 VelnoDorServiceProvider reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace VelnoDorServer
{
    internal class Api
    {
        private readonly string me, method, contentType, baseUrl;
        private readonly Dictionary<string, string> query;
        private readonly byte[] body;
        private readonly XElement store = Program.Store;

        public Api(string me, Dictionary<string, string> query, string method, byte[] body, string contentType, string baseUrl)
        {
            this.me = me; this.query = query; this.method = method; this.body = body; this.contentType = contentType; this.baseUrl = baseUrl;
        }

        private static string Now { get { return DateTime.Now.ToString("s"); } }
        private IEnumerable<XElement> All(string table) { return store.Element(table).Elements(); }
        private static string A(XElement e, string name) { return (string)e.Attribute(name); }

        public object Run(string[] s)
        {
            string verb = query.ContainsKey("method") ? query["method"].ToUpperInvariant() : method;
            switch (s[0])
            {
                case "date": return new XElement("date", Now);
                case "companies": return new XElement("companies", new XElement("company", new XElement("Id", "c1"), new XElement("Name", "VelnoDor")));
                case "logindetails":
                    var u = UserXml(me);
                    u.Add(new XElement("FIRST_NAME", A(User(me), "first")), new XElement("LAST_NAME", A(User(me), "last")));
                    return u;
                case "username": return UserXml(User(s[1]) == null ? Fail(404, "No such user") : s[1]);
                case "spaces":
                    return s.Length > 1 ? SpaceXml(Space(s[1])) : new XElement("spaces", All("spaces").Where(IsMember).Select(SpaceXml));
                case "space": return new XElement("members", Space(s[2]).Elements("member").Select(m => UserXml(A(m, "user"))));
                case "search":
                    string q = query.ContainsKey("q") ? query["q"] : "";
                    return new XElement("files", All("files").Where(f => IsMember(Space(A(f, "space"), false)) && A(f, "name").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).Select(FileXml));
                case "folders": return Folders(s);
                case "files": return Files(s);
                case "file":
                    if (s.Length == 4 && s[2] == "delete") { DeleteFile(File(s[1], s[3])); return new XElement("success"); }
                    var file = File(s[1], s[2]);
                    Viewed(file);
                    var x = FileXml(file);
                    if (query.ContainsKey("includeComments") && query["includeComments"] == "true") x.Add(CommentsXml(A(file, "id")));
                    return x;
                case "locks": return Locks(s);
                case "favorites":
                    if (s.Length == 1) return new XElement("favorites", All("files").Where(f => f.Elements("favorite").Any(v => A(v, "user") == me)).Select(FileXml));
                    var fav = File(s[1], s[2]);
                    fav.Elements("favorite").Where(v => A(v, "user") == me).Remove();
                    if (verb == "PUT") fav.Add(new XElement("favorite", new XAttribute("user", me)));
                    return FileXml(fav);
                case "lastViewed":
                    return new XElement("lastViewed", All("viewed").Where(v => A(v, "user") == me).OrderByDescending(v => A(v, "date"))
                        .Select(v => All("files").FirstOrDefault(f => A(f, "id") == A(v, "file"))).Where(f => f != null).Select(FileXml));
                case "comments": return AddComment(s[1]);
                case "subscribers":
                    var sub = File(s[1], s.Length == 4 ? s[3] : s[2]);
                    if (s.Length == 4)
                    {
                        var ids = query.Where(p => p.Key.StartsWith("subscribers[")).Select(p => p.Value).ToList();
                        sub.Elements("subscriber").Where(v => ids.Contains(A(v, "user"))).Remove();
                        if (verb == "POST")
                            foreach (var id in ids.Where(id => Space(A(sub, "space")).Elements("member").Any(m => A(m, "user") == id)))
                                sub.Add(new XElement("subscriber", new XAttribute("user", id)));
                    }
                    return new XElement("subscribers", sub.Elements("subscriber").Select(v => UserXml(A(v, "user"))));
            }
            return Fail(404, "Unknown call " + s[0]);
        }

        private static string Fail(int status, string message) { throw new ApiException(status, message); }

        #region Lookups

        private XElement User(string id) { return All("users").FirstOrDefault(u => A(u, "id") == id); }
        private bool IsMember(XElement space) { return space.Elements("member").Any(m => A(m, "user") == me); }

        private XElement Space(string id, bool check = true)
        {
            var space = All("spaces").FirstOrDefault(o => A(o, "id") == id);
            if (space == null) Fail(404, "No such workspace");
            if (check && !IsMember(space)) Fail(403, "You are not a member of this workspace");
            return space;
        }

        private XElement Folder(string id, string spaceId)
        {
            Space(spaceId);
            return All("folders").FirstOrDefault(f => A(f, "id") == id && A(f, "space") == spaceId) ?? (XElement)(object)Fail(404, "No such folder");
        }

        private XElement File(string id, string spaceId)
        {
            Space(spaceId);
            return All("files").FirstOrDefault(f => A(f, "id") == id && A(f, "space") == spaceId) ?? (XElement)(object)Fail(404, "No such file");
        }

        private void Viewed(XElement file)
        {
            All("viewed").Where(v => A(v, "user") == me && A(v, "file") == A(file, "id")).Remove();
            store.Element("viewed").Add(new XElement("v", new XAttribute("user", me), new XAttribute("file", A(file, "id")), new XAttribute("date", Now)));
        }

        #endregion

        #region XML replies

        private XElement UserXml(string id)
        {
            var u = User(id);
            string name = (A(u, "first") + " " + A(u, "last")).Trim();
            return new XElement("user", new XAttribute("id", id), new XElement("Name", name), new XElement("Login", A(u, "login")),
                new XElement("Email", A(u, "login") + "@velnodor.local"), new XElement("ProfilePageUrl", baseUrl + "/profile/" + id),
                new XElement("ProfilePicture", ""), new XElement("SyncUrl", ""), new XElement("InternalUser", "true"),
                new XElement("Company", "VelnoDor"), new XElement("JobTitle", ""), new XElement("Phone", ""), new XElement("MobilePhone", ""), new XElement("IMList"));
        }

        private static XElement SpaceXml(XElement space)
        {
            return new XElement("space", new XElement("Id", A(space, "id")), new XElement("Name", A(space, "name")));
        }

        private static XElement FolderXml(XElement f)
        {
            return new XElement("folder", new XElement("Id", A(f, "id")), new XElement("Name", A(f, "name")), new XElement("ParentId", A(f, "parent")),
                new XElement("_spaceId", A(f, "space")), new XElement("IsSystemFolder", A(f, "parent") == "" ? "true" : "false"));
        }

        private XElement FileXml(XElement f)
        {
            return new XElement("file", new XElement("Id", A(f, "id")), new XElement("Name", A(f, "name")), new XElement("FolderId", A(f, "folder")),
                new XElement("_spaceId", A(f, "space")), new XElement("SpaceName", A(Space(A(f, "space"), false), "name")),
                new XElement("Version", A(f, "version")), new XElement("Description", A(f, "description")), new XElement("Modifier", A(f, "modifier")),
                new XElement("Status", A(f, "status")), new XElement("CreatedDate", A(f, "created")), new XElement("UpdateDate", A(f, "updated")),
                new XElement("IsFavorite", f.Elements("favorite").Any(v => A(v, "user") == me) ? "True" : "False"),
                new XElement("IsReadOnly", "false"), new XElement("Url", baseUrl + "/file/" + A(f, "id")));
        }

        private XElement CommentsXml(string fileId)
        {
            return new XElement("comments", All("comments").Where(c => A(c, "file") == fileId).Select(c =>
                new XElement("comment", new XElement("Id", A(c, "id")), new XElement("Message", c.Value), new XElement("Date", A(c, "date")), UserXml(A(c, "user")))));
        }

        #endregion

        #region Folders

        private object Folders(string[] s)
        {
            if (s.Length == 2)
                return new XElement("folders", All("folders").Where(f => A(f, "space") == A(Space(s[1]), "id")).Select(FolderXml));
            if (s.Length == 5 && s[2] == "name")
            {
                var parent = Folder(s[1], s[4]);
                if (All("folders").Any(f => A(f, "parent") == A(parent, "id") && A(f, "name") == s[3])) Fail(409, "A folder with this name already exists");
                var folder = new XElement("folder", new XAttribute("id", Program.CreateId("f")), new XAttribute("space", s[4]), new XAttribute("parent", s[1]), new XAttribute("name", s[3]));
                store.Element("folders").Add(folder);
                return FolderXml(folder);
            }
            var f0 = Folder(s[1], s[2]);
            if (s.Length == 7)
            {
                var target = Folder(s[4], s[6]);
                foreach (var sub in Subtree(f0)) sub.SetAttributeValue("space", s[6]);
                foreach (var file in All("files").Where(x => Subtree(f0).Any(sub => A(sub, "id") == A(x, "folder")))) file.SetAttributeValue("space", s[6]);
                f0.SetAttributeValue("parent", A(target, "id"));
                return FolderXml(f0);
            }
            if (method == "DELETE")
            {
                if (A(f0, "parent") == "") Fail(403, "The root folder of a workspace cannot be deleted");
                var tree = Subtree(f0).ToList();
                foreach (var file in All("files").Where(x => tree.Any(sub => A(sub, "id") == A(x, "folder"))).ToList()) DeleteFile(file);
                foreach (var sub in tree) sub.Remove();
                return new XElement("success");
            }
            return FolderXml(f0);
        }

        private IEnumerable<XElement> Subtree(XElement folder)
        {
            return new[] { folder }.Concat(All("folders").Where(f => A(f, "parent") == A(folder, "id")).ToList().SelectMany(Subtree));
        }

        #endregion

        #region Files

        private object Files(string[] s)
        {
            if (method == "PUT") return Upload(s.Length > 1 ? s[1] : null);
            if (s.Length == 3)
            {
                var folder = Folder(s[1], s[2]);
                return new XElement("folderContent", new XElement("baseObject", FolderXml(folder)),
                    new XElement("files", All("files").Where(f => A(f, "folder") == A(folder, "id")).Select(FileXml)));
            }
            var file = File(s[1], s[2]);
            if (s.Length == 4 && s[3] == "download")
            {
                Viewed(file);
                return System.IO.File.ReadAllBytes(Program.BlobPath(A(file, "id"), A(file, "version")));
            }
            var target = Folder(s[4], s[6]);
            file.SetAttributeValue("folder", A(target, "id"));
            file.SetAttributeValue("space", s[6]);
            return FileXml(file);
        }

        /// <summary>
        /// A new file (PUT /files/) or a new version of one (PUT /files/{id}, replaceContent=true),
        /// from the multipart form: requestBody, messagebody (space), folderId, messageTitle
        /// (description), messageheader (status), [replaceContent], file.
        /// </summary>
        private XElement Upload(string fileId)
        {
            var parts = Multipart();
            string spaceId = Text(parts, "messagebody"), folderId = Text(parts, "folderId");
            var content = parts["file"];
            XElement file;
            if (fileId == null)
            {
                Folder(folderId, spaceId);
                file = new XElement("file", new XAttribute("id", Program.CreateId("d")), new XAttribute("space", spaceId), new XAttribute("folder", folderId),
                    new XAttribute("name", content.Item1), new XAttribute("version", 0), new XAttribute("created", Now), new XElement("subscriber", new XAttribute("user", me)));
                store.Element("files").Add(file);
            }
            else
            {
                file = File(fileId, spaceId);
                if (Text(parts, "replaceContent") != "true") Fail(400, "replaceContent is required to update a file");
            }
            string version = ((int)file.Attribute("version") + 1).ToString();
            System.IO.File.WriteAllBytes(Program.BlobPath(A(file, "id"), version), content.Item2);
            file.SetAttributeValue("version", version);
            file.SetAttributeValue("updated", Now);
            file.SetAttributeValue("modifier", me);
            file.SetAttributeValue("description", Text(parts, "messageTitle"));
            file.SetAttributeValue("status", Text(parts, "messageheader"));
            return FileXml(file);
        }

        private static string Text(Dictionary<string, Tuple<string, byte[]>> parts, string name)
        {
            return parts.ContainsKey(name) ? Encoding.UTF8.GetString(parts[name].Item2) : null;
        }

        /// <summary>
        /// The parts of a multipart/form-data body by name: (file name, content). A part ends with
        /// the line break before the next boundary (CRLF or LF).
        /// </summary>
        private Dictionary<string, Tuple<string, byte[]>> Multipart()
        {
            string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
            var result = new Dictionary<string, Tuple<string, byte[]>>();
            byte[] marker = Encoding.ASCII.GetBytes(boundary);
            int start = IndexOf(body, marker, 0);
            while (start >= 0)
            {
                int headerStart = start + marker.Length;
                int next = IndexOf(body, marker, headerStart);
                if (next < 0) break;
                string rest = Encoding.UTF8.GetString(body, headerStart, Math.Min(next - headerStart, 1024));
                int blank = rest.IndexOf("\n\n"), blankCr = rest.IndexOf("\r\n\r\n");
                int headerLength = blankCr >= 0 && (blank < 0 || blankCr < blank) ? blankCr + 4 : blank + 2;
                string headers = rest.Substring(0, headerLength);
                int dataStart = headerStart + Encoding.UTF8.GetByteCount(headers), dataEnd = next;
                if (dataEnd > dataStart && body[dataEnd - 1] == '\n') dataEnd--;
                if (dataEnd > dataStart && body[dataEnd - 1] == '\r') dataEnd--;
                string name = Between(headers, "name=\"", "\""), fileName = Between(headers, "filename=\"", "\"");
                result[name] = Tuple.Create(fileName, body.Skip(dataStart).Take(dataEnd - dataStart).ToArray());
                start = next;
            }
            return result;
        }

        private static string Between(string text, string from, string to)
        {
            int i = text.IndexOf(from);
            return i < 0 ? null : text.Substring(i + from.Length, text.IndexOf(to, i + from.Length) - i - from.Length);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }

        private void DeleteFile(XElement file)
        {
            for (int v = 1; v <= (int)file.Attribute("version"); v++)
                System.IO.File.Delete(Program.BlobPath(A(file, "id"), v.ToString()));
            All("comments").Where(c => A(c, "file") == A(file, "id")).Remove();
            All("locks").Where(l => A(l, "file") == A(file, "id")).Remove();
            file.Remove();
        }

        #endregion

        #region Locks and comments

        private object Locks(string[] s)
        {
            var file = File(s[1], s.Length == 4 ? s[3] : s[2]);
            All("locks").Where(l => DateTime.Parse(A(l, "expires")) < DateTime.Now).Remove();
            if (s.Length == 4)
            {
                All("locks").Where(l => A(l, "file") == A(file, "id") && A(l, "user") == me).Remove();
                if (s[2] == "space")
                    store.Element("locks").Add(new XElement("lock", new XAttribute("file", A(file, "id")), new XAttribute("user", me),
                        new XAttribute("expires", DateTime.Now.AddSeconds(int.Parse(query["timeout"])).ToString("s"))));
                return new XElement("success");
            }
            return new XElement("locks", All("locks").Where(l => A(l, "file") == A(file, "id")).Select(l =>
                new XElement("lock", new XElement("UserId", A(l, "user")), new XElement("Expires", A(l, "expires")))));
        }

        /// <summary>
        /// POST /comments/{fileId}: cdspace, htmlComment, message (RFC 3986 encoded), notifyAll,
        /// notifyMe; returns all the file's comments.
        /// </summary>
        private object AddComment(string fileId)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in Encoding.UTF8.GetString(body).Split('&'))
            {
                int i = pair.IndexOf('=');
                if (i > 0) form[pair.Substring(0, i)] = Uri.UnescapeDataString(pair.Substring(i + 1));
            }
            var file = File(fileId, form["cdspace"]);
            store.Element("comments").Add(new XElement("comment", new XAttribute("id", Program.CreateId("c")), new XAttribute("file", A(file, "id")),
                new XAttribute("user", me), new XAttribute("date", Now), form["message"]));
            if (form["notifyMe"] == "true" && !file.Elements("subscriber").Any(v => A(v, "user") == me))
                file.Add(new XElement("subscriber", new XAttribute("user", me)));
            return CommentsXml(A(file, "id"));
        }

        #endregion
    }
}
