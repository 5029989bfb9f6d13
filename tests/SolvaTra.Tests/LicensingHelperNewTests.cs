/*
 * Runs the licensing manager against the licence service from stubs/LicenseServer, started under
 * mono as a separate process whose standard output records each call it answers. The test points
 * the settings' service URL at that process and plants an unreadable licence file. It then checks
 * that a check reports NoLicense and removes the file, that a second check comes from the cache,
 * and that activation is refused. The server's output must then show exactly one lookup and one
 * create call. RepoPaths.Root finds the repository folder that holds stubs/, so the executable can
 * be located.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LicensingHelperNew;
using SolvaTra.Common.Utilities;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class LicensingHelperNewTests
    {
        private const string UrlSetting = "LicensingHelperNew_LicenserService_LicenseService";

        [Fact]
        public void CheckIfLicenseAvailable_RefusingService_NoLicenseCachedAndActivationRefused()
        {
            using (var home = new TestHome())
            using (var server = new LicenseServerProcess())
            {
                // Settings.Default is process-wide, so the old URL is kept and restored in
                // finally.
                object oldUrl = LicensingHelperNew.Properties.Settings.Default[UrlSetting];
                LicensingHelperNew.Properties.Settings.Default[UrlSetting] = server.Url + "LicenseService.asmx";
                try
                {
                    // A new account on each run keeps cached answers from earlier checks out of
                    // this test.
                    string account = "User" + Guid.NewGuid().ToString("N") + "@Example.com";
                    var user = new LicensingUser("addin", "secret");
                    // An unreadable local licence file is removed and the service is asked.
                    string licenseFile = Path.Combine(CommonUtilities.AppDataPath, "licensing", CommonUtilities.MD5Hash(account.ToLower()) + ".dat");
                    Directory.CreateDirectory(Path.GetDirectoryName(licenseFile));
                    File.WriteAllBytes(licenseFile, new byte[] { 1, 2, 3 });

                    Assert.Equal(LicensingManager.LicenseState.NoLicense, LicensingManager.CheckIfLicenseAvailable(account, user, 177));
                    Assert.False(File.Exists(licenseFile));
                    // Within the hour the answer comes from the cache, without asking again.
                    Assert.Equal(LicensingManager.LicenseState.NoLicense, LicensingManager.CheckIfLicenseAvailable(account, user, 177));
                    // Activation returns null when it is refused, and it writes no licence file
                    // either.
                    Assert.Null(LicensingManager.ActivateLicense(account, user, true, 177));
                    Assert.False(File.Exists(licenseFile));

                    // There are only two calls, because the cached second check never reached the
                    // server.
                    Assert.Equal(new[] { "GetLicenseByActivationIdentity " + account + " refused", "CreateLicenseKey " + account + " refused" }, server.WaitForCalls(2));
                }
                finally
                {
                    LicensingHelperNew.Properties.Settings.Default[UrlSetting] = oldUrl;
                }
            }
        }

        /// <summary>The licence service stand-in (stubs/LicenseServer), run on a free port of 127.0.0.1.</summary>
        private sealed class LicenseServerProcess : IDisposable
        {
            private readonly Process _process;
            private readonly List<string> _lines = new List<string>();

            public LicenseServerProcess()
            {
                // Port 0 gives a free port, and the probe releases it for the server process.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/";

                string exe = Path.Combine(RepoPaths.Root, "stubs", "LicenseServer", "bin", "Debug", "net48", "LicenseServer.exe");
                _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });
                // Output lines arrive on another thread, so adds to the list are made under its
                // lock.
                _process.OutputDataReceived += (s, e) =>
                {
                    if (e.Data != null)
                    {
                        lock (_lines) _lines.Add(e.Data);
                    }
                };
                // Standard error is read and discarded so that a full pipe cannot stall the
                // process.
                _process.ErrorDataReceived += (s, e) => { };
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
                // The first line tells that it listens.
                WaitForLines(1);
                // The first line must name this URL. Otherwise the process is stopped, and the
                // constructor fails with whatever output it got.
                if (_lines.Count == 0 || !_lines[0].StartsWith("Licence service stand-in on " + Url))
                {
                    Dispose();
                    throw new InvalidOperationException("The licence service stand-in did not start: " + string.Join(" ", _lines));
                }
            }

            public string Url { get; }

            /// <summary>The lines it printed for the calls it answered (after its first line).</summary>
            public string[] WaitForCalls(int count)
            {
                // Waits for count lines plus the startup line, then 200 ms more, so a late extra
                // line would also be caught and make the comparison fail.
                WaitForLines(count + 1);
                Thread.Sleep(200);
                lock (_lines) return _lines.Skip(1).ToArray();
            }

            private void WaitForLines(int count)
            {
                // Polls for up to 10 s, 100 tries of 100 ms, and stops early if the process has
                // exited.
                for (int i = 0; i < 100 && _lines.Count < count && !_process.HasExited; i++) Thread.Sleep(100);
            }

            public void Dispose()
            {
                // Only a process that is still running is killed, and the wait of up to 5 s lets
                // it exit before its handle is disposed.
                if (!_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit(5000);
                }
                _process.Dispose();
            }
        }
    }

    internal static class RepoPaths
    {
        /// <summary>The repository folder (the one holding stubs/), found above the test binaries.</summary>
        public static string Root
        {
            get
            {
                // Walks up from the test binary folder until it finds a folder that contains
                // stubs. If it reaches the root without one, it throws.
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                {
                    dir = dir.Parent;
                }
                return dir?.FullName ?? throw new DirectoryNotFoundException("stubs/ not found above " + AppDomain.CurrentDomain.BaseDirectory);
            }
        }
    }
}
