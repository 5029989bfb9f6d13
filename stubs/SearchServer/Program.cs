// Stand-in for the web and image search service that the add-in's search form (009
// IxriVia.Search.SearchForm) asks for pictures. It answers from a local folder of pictures:
//   GET /search?q=WORDS[&size=small|medium|large|extralarge][&type=face|photo|clipart|line]
//     -> <results query=".." suggestion=".."><picture name=".." url=".." width=".." height=".." /></results>
//        a picture matches when one of the query's words is a word of its file name; the size is
//        its longest side (small up to 150 pixels, medium up to 500, large up to 1000, extra large
//        above); its type is the sub-folder it lies in. With no match, "suggestion" holds the
//        query with each word replaced by the nearest word of a picture's name, when one is close.
//   GET /pictures/PATH -> the picture file.
// Listens on 127.0.0.1 only:
//   mono SearchServer.exe PORT PICTURES-FOLDER
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace SearchServer
{
    internal static class Program
    {
        private static readonly string[] Extensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };
        private static string folder;

        private static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[0], out port) || !Directory.Exists(args[1]))
            {
                Console.Error.WriteLine("usage: mono SearchServer.exe PORT PICTURES-FOLDER");
                return 2;
            }
            folder = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Search server on http://127.0.0.1:{0}/ pictures {1}", port, folder);
            while (true)
            {
                var context = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);
                byte[] reply;
                if (path == "/search")
                {
                    response.ContentType = "text/xml; charset=utf-8";
                    reply = Encoding.UTF8.GetBytes(Search(request.QueryString["q"] ?? "", request.QueryString["size"], request.QueryString["type"],
                        "http://" + request.Url.Authority + "/pictures/").ToString());
                }
                else if (path.StartsWith("/pictures/") && Pictures().Contains(Path.GetFullPath(Path.Combine(folder, path.Substring(10)))))
                {
                    response.ContentType = "image/" + Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
                    reply = File.ReadAllBytes(Path.Combine(folder, path.Substring(10)));
                }
                else
                {
                    response.StatusCode = 404;
                    reply = Encoding.UTF8.GetBytes("Not found");
                }
                response.ContentLength64 = reply.Length;
                response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static IEnumerable<string> Pictures()
        {
            return Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Where(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant()));
        }

        private static string[] Words(string text)
        {
            return new string(text.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray()).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static XElement Search(string query, string size, string type, string baseUrl)
        {
            string[] words = Words(query);
            var results = new XElement("results", new XAttribute("query", query));
            var nameWords = new HashSet<string>();
            foreach (string file in Pictures().OrderBy(f => f))
            {
                string relative = file.Substring(folder.Length + 1).Replace('\\', '/');
                string[] name = Words(Path.GetFileNameWithoutExtension(file));
                nameWords.UnionWith(name);
                if (!words.Any(name.Contains))
                    continue;
                string kind = relative.Contains('/') ? relative.Substring(0, relative.IndexOf('/')).ToLowerInvariant() : "";
                if (!string.IsNullOrEmpty(type) && kind != type)
                    continue;
                int width, height;
                using (var image = Image.FromFile(file))
                {
                    width = image.Width;
                    height = image.Height;
                }
                int side = Math.Max(width, height);
                string sizeName = side <= 150 ? "small" : side <= 500 ? "medium" : side <= 1000 ? "large" : "extralarge";
                if (!string.IsNullOrEmpty(size) && sizeName != size)
                    continue;
                results.Add(new XElement("picture", new XAttribute("name", Path.GetFileName(file)),
                    new XAttribute("url", baseUrl + string.Join("/", relative.Split('/').Select(Uri.EscapeDataString))),
                    new XAttribute("width", width), new XAttribute("height", height)));
            }
            if (!results.HasElements && nameWords.Count > 0)
            {
                string[] nearest = words.Select(w => nameWords.OrderBy(n => Distance(w, n)).First()).ToArray();
                if (words.Where((w, i) => nearest[i] != w && Distance(w, nearest[i]) <= 2).Any())
                    results.Add(new XAttribute("suggestion", string.Join(" ", nearest.Select((n, i) => Distance(words[i], n) <= 2 ? n : words[i]))));
            }
            return results;
        }

        /// <summary>The number of letters to insert, delete or change to turn one word into the other.</summary>
        private static int Distance(string a, string b)
        {
            var row = Enumerable.Range(0, b.Length + 1).ToArray();
            for (int i = 1; i <= a.Length; i++)
            {
                int diagonal = row[0];
                row[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int above = row[j];
                    row[j] = Math.Min(Math.Min(row[j] + 1, row[j - 1] + 1), diagonal + (a[i - 1] == b[j - 1] ? 0 : 1));
                    diagonal = above;
                }
            }
            return row[b.Length];
        }
    }
}
