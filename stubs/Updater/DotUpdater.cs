// Stand-in for DotUpdater (Updater and its Logger), with the members 015 FenteRel uses. It does the
// real work: reads the RSS update feed at the URL it is given, finds a version newer than the
// installed one, downloads its file with progress and hands the task to the activation processor.
// Feed: <rss><channel><item><version>2.1.0.0</version><enclosure url="SolvaTra.msi"/>
// [<md5>hex</md5>]</item>...</channel></rss>; a relative url is taken from the feed's address.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using Katersoft.Downloaders;
using Microsoft.ApplicationBlocks.Updater;

namespace DotUpdater
{
    /// <summary>Where the updater reports problems; the product overrides it to use its own log.</summary>
    public class Logger
    {
        public virtual void LogWarning(string message)
        {
            Trace.TraceWarning(message);
        }

        public virtual void LogException(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }

        public virtual void LogAndThrowException(Exception exception)
        {
            Trace.TraceError(exception.ToString());
            throw exception;
        }
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(long bytesTransferred, long bytesTotal)
        {
            BytesTransferred = bytesTransferred;
            BytesTotal = bytesTotal;
        }

        public long BytesTransferred { get; private set; }

        public long BytesTotal { get; private set; }
    }

    public class DownloadErrorEventArgs : EventArgs
    {
        public DownloadErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class Updater
    {
        private readonly Logger _logger;
        private readonly HttpDownloader _downloader;
        private readonly IActivationProcessor _activationProcessor;
        private readonly string _rssUrl;

        public Updater(Logger logger, HttpDownloader downloader, IActivationProcessor activationProcessor, string rssUrl)
        {
            _logger = logger;
            _downloader = downloader;
            _activationProcessor = activationProcessor;
            _rssUrl = rssUrl;
        }

        /// <summary>Folder under which each version's files are downloaded (one sub-folder per version).</summary>
        public string AppDataPath { get; set; }

        public event EventHandler OnDownloadCompleted;

        public event EventHandler<DownloadErrorEventArgs> OnDownloadError;

        public event EventHandler<DownloadProgressEventArgs> OnDownloadProgress;

        /// <summary>
        /// Reads the feed and returns a task for its newest version if that is newer than the
        /// installed one (the version of the assembly that holds the activation processor), else null.
        /// </summary>
        public UpdaterTask CheckForUpdates()
        {
            Version installed = _activationProcessor.GetType().Assembly.GetName().Version;
            XDocument feed;
            using (var client = new WebClient())
            {
                feed = XDocument.Parse(client.DownloadString(_rssUrl));
            }

            XElement newest = null;
            Version newestVersion = installed;
            foreach (XElement item in feed.Descendants("item"))
            {
                Version version;
                if (!Version.TryParse(((string)item.Element("version") ?? string.Empty).Trim(), out version))
                {
                    _logger.LogWarning("Update feed item without a valid version: " + item.Element("title"));
                }
                else if (version > newestVersion)
                {
                    newest = item;
                    newestVersion = version;
                }
            }

            if (newest == null)
            {
                return null;
            }

            string file = (string)newest.Elements("enclosure").Select(e => e.Attribute("url")).FirstOrDefault() ?? (string)newest.Element("link");
            var url = new Uri(new Uri(_rssUrl), file.Trim());
            var task = new UpdaterTask
            {
                Version = newestVersion.ToString(),
                Files = new[] { Path.GetFileName(url.LocalPath) },
                DownloadFilesBase = Path.Combine(AppDataPath, newestVersion.ToString()),
                FileUrl = url,
                FileMd5 = (string)newest.Element("md5")
            };
            // A finished download is moved into place only after it is complete and checked.
            task.Downloaded = File.Exists(Path.Combine(task.DownloadFilesBase, task.Files[0]));
            return task;
        }

        /// <summary>Downloads the task's file in the background; raises progress, then completed or error.</summary>
        public void BeginDownload(UpdaterTask task)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Directory.CreateDirectory(task.DownloadFilesBase);
                    string file = Path.Combine(task.DownloadFilesBase, task.Files[0]);
                    string part = file + ".part";
                    _downloader.Download(task.FileUrl, part, (done, total) =>
                    {
                        var progress = OnDownloadProgress;
                        if (progress != null)
                        {
                            progress(this, new DownloadProgressEventArgs(done, total));
                        }
                    });

                    if (!string.IsNullOrEmpty(task.FileMd5))
                    {
                        string md5;
                        using (var hash = MD5.Create())
                        using (Stream stream = File.OpenRead(part))
                        {
                            md5 = BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", string.Empty);
                        }

                        if (!string.Equals(md5, task.FileMd5.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            File.Delete(part);
                            throw new ApplicationUpdaterException("Downloaded file " + task.FileUrl + " has MD5 " + md5 + ", the feed says " + task.FileMd5);
                        }
                    }

                    File.Delete(file);
                    File.Move(part, file);
                    task.Downloaded = true;
                    var completed = OnDownloadCompleted;
                    if (completed != null)
                    {
                        completed(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                    var error = OnDownloadError;
                    if (error != null)
                    {
                        error(this, new DownloadErrorEventArgs(ex));
                    }
                }
            });
        }

        /// <summary>Hands the downloaded task to the activation processor.</summary>
        public void Install(UpdaterTask task)
        {
            try
            {
                _activationProcessor.Init(task);
                _activationProcessor.PrepareExecution();
                _activationProcessor.Execute();
            }
            catch (Exception ex)
            {
                _activationProcessor.OnError();
                _logger.LogAndThrowException(ex);
            }
        }
    }
}
