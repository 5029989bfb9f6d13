// Stand-in for the VelnoDor REST server (OAuth 1.0a + XML API v3.0) that 001
// VelnoDorRequestHandler calls. It does the work for real, keeping everything in a data folder
// (store.xml and the file versions under blobs/): users and tokens, spaces (workspaces) and
// their members, folders, files and their versions, comments, shared locks, subscribers,
// favorites and recently viewed files. Every call is checked against its HMAC-SHA1 signature.
// Listens on 127.0.0.1 only:
//   mono VelnoDorServer.exe PORT DATADIR [login:password:First Last ...] [--consumer KEY:SECRET]
// Each login given is created once, with a workspace of its own and membership in "Shared".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace VelnoDorServer
{
    internal class ApiException : Exception
    {
        public readonly int Status;
        public ApiException(int status, string message) : base(message) { Status = status; }
    }

    internal static class Program
    {
        private static string dataDir, consumerKey = "YOUR_CONSUMER_KEY", consumerSecret = "YOUR_CONSUMER_SECRET";
        private static XElement store;
        private static readonly object sync = new object();

        private static int Main(string[] args)
        {
            int port;
            var rest = args.ToList();
            int c = rest.IndexOf("--consumer");
            if (c >= 0 && c + 1 < rest.Count)
            {
                var kv = rest[c + 1].Split(new[] { ':' }, 2);
                consumerKey = kv[0];
                consumerSecret = kv[1];
                rest.RemoveRange(c, 2);
            }
            if (rest.Count < 2 || !int.TryParse(rest[0], out port))
            {
                Console.Error.WriteLine("usage: mono VelnoDorServer.exe PORT DATADIR [login:password:First Last ...] [--consumer KEY:SECRET]");
                return 2;
            }
            dataDir = rest[1];
            Directory.CreateDirectory(Path.Combine(dataDir, "blobs"));
            string storePath = Path.Combine(dataDir, "store.xml");
            store = File.Exists(storePath) ? XElement.Load(storePath)
                : new XElement("store", new XAttribute("next", 1), new XElement("users"), new XElement("tokens"), new XElement("spaces"),
                    new XElement("folders"), new XElement("files"), new XElement("comments"), new XElement("locks"), new XElement("viewed"));
            foreach (var user in rest.Skip(2))
                AddUser(user.Split(new[] { ':' }, 3));
            Save();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("VelnoDor server on http://127.0.0.1:{0}/ data {1}", port, Path.GetFullPath(dataDir));
            while (true)
            {
                var context = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static string NewId(string prefix)
        {
            int next = (int)store.Attribute("next");
            store.SetAttributeValue("next", next + 1);
            return prefix + next;
        }

        private static void Save()
        {
            string path = Path.Combine(dataDir, "store.xml");
            store.Save(path + ".tmp");
            if (File.Exists(path)) File.Delete(path);
            File.Move(path + ".tmp", path);
        }

        private static void AddUser(string[] parts)
        {
            if (parts.Length < 3 || store.Element("users").Elements().Any(u => (string)u.Attribute("login") == parts[0]))
                return;
            string[] names = parts[2].Split(new[] { ' ' }, 2);
            string id = NewId("u");
            store.Element("users").Add(new XElement("user", new XAttribute("id", id), new XAttribute("login", parts[0]),
                new XAttribute("pwd", Md5(parts[1])), new XAttribute("first", names[0]), new XAttribute("last", names.Length > 1 ? names[1] : "")));
            AddSpace(parts[2], id);
            var shared = store.Element("spaces").Elements().FirstOrDefault(s => (string)s.Attribute("name") == "Shared") ?? AddSpace("Shared", null);
            shared.Add(new XElement("member", new XAttribute("user", id)));
        }

        private static XElement AddSpace(string name, string member)
        {
            var space = new XElement("space", new XAttribute("id", NewId("s")), new XAttribute("name", name));
            if (member != null) space.Add(new XElement("member", new XAttribute("user", member)));
            store.Element("spaces").Add(space);
            // A workspace's own (root) folder has the workspace's id.
            store.Element("folders").Add(new XElement("folder", new XAttribute("id", (string)space.Attribute("id")), new XAttribute("space", (string)space.Attribute("id")),
                new XAttribute("parent", ""), new XAttribute("name", name)));
            return space;
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")).ToArray());
        }

        #region HTTP

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            byte[] reply;
            string contentType = "text/xml; charset=utf-8";
            try
            {
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                object result;
                lock (sync)
                {
                    result = Dispatch(request, body);
                    Save();
                }
                if (result is byte[]) { reply = (byte[])result; contentType = "application/octet-stream"; }
                else if (result is string) { reply = Encoding.UTF8.GetBytes((string)result); contentType = "text/plain"; }
                else reply = Encoding.UTF8.GetBytes(((XElement)result).ToString(SaveOptions.DisableFormatting));
            }
            catch (ApiException ex)
            {
                status = ex.Status;
                reply = Encoding.UTF8.GetBytes(new XElement("response", new XElement("error", ex.Message)).ToString());
            }
            catch (Exception ex)
            {
                status = 500;
                reply = Encoding.UTF8.GetBytes(new XElement("response", new XElement("error", ex.Message)).ToString());
            }
            Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.RawUrl, status);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        private static Dictionary<string, string> ParseForm(string text)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in (text ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                result[Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1));
            }
            return result;
        }

        private static string Encode(string value)
        {
            var builder = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                char ch = (char)b;
                if (char.IsLetterOrDigit(ch) && b < 128 || "-._~".IndexOf(ch) >= 0) builder.Append(ch);
                else builder.Append('%').Append(b.ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Checks the OAuth 1.0a HMAC-SHA1 signature of the request (over method, URL and query
        /// parameters) with the consumer secret and the named token's secret; returns the token.
        /// </summary>
        private static XElement CheckSignature(HttpListenerRequest request, string tokenKind)
        {
            string header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("OAuth ")) throw new ApiException(401, "Unauthorized User");
            var oauth = header.Substring(6).Split(',').Select(p => p.Trim().Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Trim('"')));
            string token;
            oauth.TryGetValue("oauth_token", out token);
            XElement tokenElement = null;
            if (tokenKind != null)
            {
                tokenElement = store.Element("tokens").Elements().FirstOrDefault(t => (string)t.Attribute("value") == token && ((string)t.Attribute("kind")).StartsWith(tokenKind));
                if (tokenElement == null) throw new ApiException(401, "Unauthorized User");
            }
            long timestamp;
            if (!oauth.ContainsKey("oauth_signature") || oauth.GetValueOrDefault("oauth_consumer_key") != consumerKey
                || !long.TryParse(oauth.GetValueOrDefault("oauth_timestamp"), out timestamp)
                || Math.Abs((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - timestamp) > 600)
                throw new ApiException(401, "Unauthorized User");
            string rawPath = request.RawUrl.Split('?')[0];
            string query = request.RawUrl.Contains("?") ? request.RawUrl.Substring(request.RawUrl.IndexOf('?') + 1) : "";
            var all = oauth.Where(p => p.Key != "oauth_signature" && p.Key != "realm").Concat(ParseForm(query))
                .Select(p => Encode(p.Key) + "=" + Encode(p.Value)).OrderBy(s => s, StringComparer.Ordinal);
            string url = "http://" + request.Headers["Host"].ToLowerInvariant() + rawPath;
            string baseString = request.HttpMethod.ToUpperInvariant() + "&" + Encode(url) + "&" + Encode(string.Join("&", all.ToArray()));
            string key = Encode(consumerSecret) + "&" + Encode(tokenElement == null ? "" : (string)tokenElement.Attribute("secret"));
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                if (Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))) != oauth["oauth_signature"])
                    throw new ApiException(401, "Unauthorized User");
            }
            return tokenElement;
        }

        private static string GetValueOrDefault(this Dictionary<string, string> d, string key)
        {
            string value;
            return d.TryGetValue(key, out value) ? value : null;
        }

        private static XElement NewToken(string kind, string user)
        {
            var token = new XElement("token", new XAttribute("value", Guid.NewGuid().ToString("N")), new XAttribute("secret", Guid.NewGuid().ToString("N")),
                new XAttribute("kind", kind), new XAttribute("user", user ?? ""));
            store.Element("tokens").Add(token);
            return token;
        }

        private static string TokenReply(XElement token)
        {
            return "oauth_token=" + (string)token.Attribute("value") + "&oauth_token_secret=" + (string)token.Attribute("secret");
        }

        #endregion

        private static object Dispatch(HttpListenerRequest request, byte[] body)
        {
            string path = request.RawUrl.Split('?')[0].TrimEnd('/');
            var query = ParseForm(request.RawUrl.Contains("?") ? request.RawUrl.Substring(request.RawUrl.IndexOf('?')) : "");
            if (path == "/rest/oauth/request_token")
            {
                CheckSignature(request, null);
                return TokenReply(NewToken("request", null));
            }
            if (path == "/rest/api/authorize" && request.HttpMethod == "POST")
            {
                var token = CheckSignature(request, "request");
                var form = ParseForm(Encoding.UTF8.GetString(body));
                var user = store.Element("users").Elements().FirstOrDefault(u => (string)u.Attribute("login") == form.GetValueOrDefault("username")
                    && string.Equals((string)u.Attribute("pwd"), form.GetValueOrDefault("password"), StringComparison.OrdinalIgnoreCase));
                if (user == null || form.GetValueOrDefault("token") != (string)token.Attribute("value"))
                    throw new ApiException(401, "Invalid username or password");
                token.SetAttributeValue("kind", "requestAuthorized");
                token.SetAttributeValue("user", (string)user.Attribute("id"));
                return "<success />";
            }
            if (path == "/rest/oauth/access_token")
            {
                var token = CheckSignature(request, "requestAuthorized");
                token.Remove();
                return TokenReply(NewToken("access", (string)token.Attribute("user")));
            }
            // A file's page in the service (the Url the API gives for a file), as a browser asks for it.
            if (path.StartsWith("/file/") && request.HttpMethod == "GET")
            {
                var file = store.Element("files").Elements().FirstOrDefault(f => "/file/" + (string)f.Attribute("id") == path);
                if (file == null) throw new ApiException(404, "Not found: " + path);
                return new XElement("html", new XElement("body", new XElement("h1", (string)file.Attribute("name")),
                    new XElement("p", "Version " + (string)file.Attribute("version") + ", updated " + (string)file.Attribute("updated"))));
            }
            const string api = "/rest/v3.0/";
            if (!path.StartsWith(api)) throw new ApiException(404, "Not found: " + path);
            string me = (string)CheckSignature(request, "access").Attribute("user");
            string[] s = path.Substring(api.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
            return new Api(me, query, request.HttpMethod, body, request.ContentType, "http://" + request.Headers["Host"]).Run(s);
        }

        internal static XElement Store { get { return store; } }
        internal static string BlobPath(string fileId, string version) { return Path.Combine(dataDir, "blobs", fileId + "." + version); }
        internal static string CreateId(string prefix) { return NewId(prefix); }
    }
}
