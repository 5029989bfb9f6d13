// Stand-in for Katersoft.Downloaders.HttpDownloader: downloads one file over HTTP, reporting progress.
using System;
using System.IO;
using System.Net;

namespace Katersoft.Downloaders
{
    public class HttpDownloader
    {
        /// <summary>Downloads <paramref name="url"/> to <paramref name="file"/>; progress gets (bytes so far, total or -1).</summary>
        public void Download(Uri url, string file, Action<long, long> progress)
        {
            WebRequest request = WebRequest.Create(url);
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (Stream output = File.Create(file))
            {
                long total = response.ContentLength, done = 0;
                var buffer = new byte[64 * 1024];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    done += read;
                    progress(done, total);
                }
            }
        }
    }
}
