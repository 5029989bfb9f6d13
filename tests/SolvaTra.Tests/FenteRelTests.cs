/*
 * Runs the auto-updater end to end against a local HTTP server. An RSS feed lists the installed
 * version and a version one major number higher. The updater must offer the newer version,
 * download its MSI bytes into the data folder with progress, record the check time and start
 * msiexec. PATH is prefixed with the repository's stubs/msiexec folder so an msiexec there is
 * found first, and MSIEXEC_LOG names the file from which the test reads the arguments it got. A
 * background thread answers requests until the listener is disposed, and it holds its first answer
 * until the test has subscribed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Solvatra.Setup.AutoUpdate;
using SolvaTra.Common.Config;
using SolvaTra.Common.Utilities;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class FenteRelTests
    {
        [Fact]
        public void NewerVersionInFeed_IsOfferedDownloadedAndInstalledWithMsiexec()
        {
            // Both variables are process-wide and other tests in the collection see them, so they
            // are saved here and restored in finally.
            string oldPath = Environment.GetEnvironmentVariable("PATH");
            string oldLog = Environment.GetEnvironmentVariable("MSIEXEC_LOG");
            using (var home = new TestHome())
            using (var listener = new HttpListener())
            {
                string msiexecLog = Path.Combine(home.Path, "msiexec.log");
                // The data folder is fixed at its first use in the process, maybe in an earlier test's home.
                Directory.CreateDirectory(CommonUtilities.AppDataPath);
                Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoPaths.Root, "stubs", "msiexec") + Path.PathSeparator + oldPath);
                Environment.SetEnvironmentVariable("MSIEXEC_LOG", msiexecLog);
                try
                {
                    Version installed = typeof(FenteRel).Assembly.GetName().Version;
                    string newer = new Version(installed.Major + 1, 0, 0, 0).ToString();
                    // A seed of 7 gives the same 200000 bytes on every run, and the download is
                    // compared with them byte for byte.
                    byte[] msi = new byte[200000];
                    new Random(7).NextBytes(msi);
                    // The first item repeats the installed version and must not be offered. The
                    // second item's relative enclosure is the path served as the MSI below.
                    string feed = "<rss version=\"2.0\"><channel><title>SolvaTra</title>"
                        + "<item><title>SolvaTra " + installed + "</title><version>" + installed + "</version><enclosure url=\"old.msi\"/></item>"
                        + "<item><title>SolvaTra " + newer + "</title><version>" + newer + "</version><enclosure url=\"files/SolvaTra.msi\"/></item>"
                        + "</channel></rss>";

                    int port = FreePort();
                    listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                    listener.Start();
                    var subscribed = new ManualResetEventSlim();
                    new Thread(() =>
                    {
                        try
                        {
                            while (true)
                            {
                                // GetContext throws once the using block closes the listener, and
                                // the catch below then ends the thread.
                                HttpListenerContext context = listener.GetContext();
                                // The first check runs at once; answer it after the test has subscribed.
                                subscribed.Wait(10000);
                                // Any path other than the feed gets the MSI bytes as its body, but
                                // only /files/SolvaTra.msi gets status 200. Other paths, such as
                                // old.msi, get 404.
                                byte[] body = context.Request.Url.AbsolutePath == "/feed.xml" ? Encoding.UTF8.GetBytes(feed) : msi;
                                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/feed.xml" || context.Request.Url.AbsolutePath == "/files/SolvaTra.msi" ? 200 : 404;
                                context.Response.ContentLength64 = body.Length;
                                context.Response.OutputStream.Write(body, 0, body.Length);
                                context.Response.Close();
                            }
                        }
                        catch (Exception)
                        {
                            // The listener was closed.
                        }
                    }) { IsBackground = true }.Start();

                    string offered = null;
                    object task = null;
                    var available = new ManualResetEventSlim();
                    // With an interval of one hour no second check runs during the test, so only
                    // the first check is answered.
                    using (var updater = new FenteRel(null, TimeSpan.FromHours(1), "http://127.0.0.1:" + port + "/feed.xml"))
                    {
                        updater.OnUpdateAvailable += (version, updateObject) =>
                        {
                            offered = version;
                            task = updateObject;
                            available.Set();
                        };
                        // The gate opens only after the handler is attached, so the event cannot
                        // be raised before anyone listens.
                        subscribed.Set();
                        Assert.True(available.Wait(20000), "OnUpdateAvailable was not raised");
                        Assert.Equal(newer, offered);

                        long transferred = 0, total = 0;
                        var completed = new ManualResetEventSlim();
                        updater.OnProgress += (done, all) => { transferred = done; total = all; };
                        updater.OnDownloadCompleted += () => completed.Set();
                        updater.Download(task);
                        Assert.True(completed.Wait(20000), "the download did not complete");
                        // The last progress report must have both counts equal to the MSI size,
                        // which shows the transfer reached its end.
                        Assert.Equal(msi.Length, transferred);
                        Assert.Equal(msi.Length, total);
                        // The download goes into the data folder under Setup and then the version,
                        // and this same path is what msiexec must receive.
                        string msiPath = Path.Combine(CommonUtilities.AppDataPath, "Setup", newer, "SolvaTra.msi");
                        Assert.Equal(msi, File.ReadAllBytes(msiPath));

                        // The check time is kept in the settings once the receiver has handled the update.
                        for (int i = 0; i < 50 && string.IsNullOrEmpty(ConfigManager.GetSetting(ConfigManager.SettingName.LastTimeChecked)); i++) Thread.Sleep(100);
                        // The loop above waits up to 5 s for the setting to appear. The window of
                        // two minutes before and one minute after now allows for slow runs.
                        Assert.NotNull(updater.LastTimeChecked);
                        Assert.InRange(updater.LastTimeChecked.Value, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));

                        updater.Install(task);
                        // Polls for up to 10 s, because the installer runs as a separate process
                        // and writes its log late.
                        for (int i = 0; i < 100 && !File.Exists(msiexecLog); i++) Thread.Sleep(100);
                        // The path is quoted only when it contains a space.
                        Assert.Equal("/passive /norestart /i " + (msiPath.Contains(" ") ? "\"" + msiPath + "\"" : msiPath), File.ReadAllText(msiexecLog).Trim());
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", oldPath);
                    Environment.SetEnvironmentVariable("MSIEXEC_LOG", oldLog);
                }
            }
        }

        /// <summary>
        /// Binding to port 0 makes the system choose a free loopback port. The probe is stopped so
        /// that the HttpListener can take that port.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
