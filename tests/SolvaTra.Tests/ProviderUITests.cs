using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using GoogleDocsServiceProvider;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.FileBrowser.Base;
using SolvaTra.FileBrowser.Controls;
using SolvaTra.ServiceProviders;
using Solvatra.Providers.ServiceProviders.Google.GoogleDocs.Account;
using Solvatra.Providers.ServiceProviders.Google.GoogleDocs.UIManager;
using Solvatra.Providers.ServiceProviders.VelnoDor;
using Xunit;

namespace SolvaTra.Tests
{
    /// <summary>
    /// The providers' UI managers (001, 003-005): popup notifier, folder tree nodes in the file
    /// browser, save extras against the VelnoDor server and GData store stand-ins.
    /// </summary>
    [Collection("Environment")]
    public class ProviderUITests
    {
        /// <summary>
        /// The file browser over the registered accounts, showing files of the given types, in a
        /// shown form as the open and save dialogs hold it.
        /// </summary>
        internal static SolvaTraFileBrowser Browse(Form form, params OfficeFileType[] types)
        {
            // With no types given, as in this file's calls, Init gets an empty list; Init runs
            // last, once the browser is docked in a shown form.
            var browser = new SolvaTraFileBrowser { Dock = DockStyle.Fill };
            form.Controls.Add(browser);
            form.Show();
            browser.Init(new Accounts(), types.ToList(), false);
            return browser;
        }

        /// <summary>No account stays registered (a stale one's folder load would show an error box).</summary>
        private static void RemoveProviders()
        {
            foreach (var provider in ServiceProviderFactory.GetAllProviderInstances())
                ServiceProviderFactory.RemoveProviderInstance(provider);
        }

        /// <summary>
        /// Polls the condition every 20 ms while WinForms handles pending messages, for at most 15
        /// s; the final assert checks it once more, so a timeout fails the test instead of
        /// returning quietly.
        /// </summary>
        internal static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 15000) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            Assert.True(done());
        }

        /// <summary>
        /// Ann signed in (her account alone registered) on a fresh VelnoDor server stand-in, with
        /// plan.docx in the folder Reports of the workspace Shared.
        /// </summary>
        internal static void WithVelnoDor(Action<VelnoDorServiceProvider, SolvaTraFolder, SolvaTraFileMetadata> test)
        {
            RemoveProviders();
            // Binding to port 0 makes the OS pick a free loopback port; the listener is stopped at
            // once so the server process can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string dataDir = Path.Combine(Path.GetTempPath(), "velnoui-" + Guid.NewGuid().ToString("N"));
            string exe = Path.Combine(RepoPaths.Root, "stubs", "VelnoDorServer", "bin", "Debug", "net48", "VelnoDorServer.exe");
            // The server gets its port, its data folder and the user Ann signs in as; stdout is
            // redirected so the test can tell when the server is up.
            var server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" \"ann:pw1:Ann Lee\"", exe, port, dataDir)) { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // Blocks until the server writes its first line, taken as the sign that it is
                // ready; the rest of its output is then drained in the background so a full pipe
                // cannot stall the server.
                server.StandardOutput.ReadLine();
                server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
                var settings = (System.Configuration.ApplicationSettingsBase)typeof(VelnoDorServiceProvider).Assembly
                    .GetType("Solvatra.Providers.ServiceProviders.VelnoDor.Properties.Settings").GetProperty("Default").GetValue(null);
                settings["ServiceUrl"] = "http://127.0.0.1:" + port;
                var credential = new NetworkCredential("ann", "pw1");
                // The credential is passed by ref, so the validator may replace it; the account is
                // added with whatever it holds afterwards.
                new VelnoDorCredentialsValidator().ValidateCredentials(ref credential);
                var account = new AccountSettings(AccountType.Jive) { UniqueId = "velnoui-" + Guid.NewGuid().ToString("N"), UserName = "ann", ServiceProvider = "VelnoDor" };
                var ann = VelnoDorServiceProvider.AddAccount(account, credential);
                var folder = ann.CreateFolder("Reports", ann.GetWorkspaceList().Single(w => w.Name == "Shared"));
                string local = Path.Combine(dataDir, "plan.docx");
                File.WriteAllText(local, "x");
                test(ann, folder, ann.UploadFile(local, "plan.docx", folder, false));
            }
            finally
            {
                // Accounts go first, then the server is killed and awaited before its data folder,
                // which also holds the uploaded plan.docx, is deleted.
                RemoveProviders();
                server.Kill();
                server.WaitForExit();
                Directory.Delete(dataDir, true);
            }
        }

        [Fact]
        public void VelnoDor_PopupNotifierShowsAndCloses()
        {
            // Its nodes provider is seen at work in the file browser (FileBrowserTests).
            WithVelnoDor((ann, folder, file) =>
            {
                // The popup must be visible straight after Show; Pump then waits up to 15 s for it
                // to dispose itself with no further call from the test.
                var notifier = (AlertControlPopupNotifier)ann.UIManager.GetPopupNotifier();
                notifier.Show("Connection to the server is working", 300);
                Assert.True(notifier.Popup.Visible);
                Pump(() => notifier.Popup.IsDisposed);
            });
        }

        [Fact]
        public void GoogleDocs_NodesProviderBuildsTheDocListTree_SaveControlsConvertForAPlainAccount()
        {
            using (var store = new GDataStore())
            {
                store.AddAccount("ann@example.com");
                RemoveProviders();
                var settings = new AccountSettings(AccountType.Jive) { UniqueId = "docsui-" + Guid.NewGuid().ToString("N"), UserName = "ann@example.com", ServiceProvider = "GoogleDocs" };
                var docs = AbstractServiceProvider.AddAccount(settings, new NetworkCredential("ann@example.com", "pw"));
                try
                {
                    // Reports is created with no parent folder, and the tree check below expects
                    // it as the only folder under the doc list node.
                    docs.CreateFolder("Reports", (SolvaTraFolder)null);
                    using (var form = new Form())
                    {
                        // Nodes[0].Nodes[0] is the first child of the first root node, the only
                        // registered account; Pump waits until its first child has loaded and
                        // reads "[doclist]", and that node must be the service node's single
                        // child.
                        TreeNode service = Browse(form).NavigationTree.Nodes[0].Nodes[0];
                        Pump(() => service.Nodes[0].Text == "[doclist]");
                        Assert.Equal(new[] { "Reports" }, service.Nodes.Cast<TreeNode>().Single().Nodes.Cast<SolvaTraNode>().Select(n => n.Folder.Name));
                    }

                    // The save extras are initialised with only the account; for this plain
                    // account they validate, convert the document and list no collaborators.
                    var save = ((GoogleDocsUIManager)docs.UIManager).GetSaveAdvancedControls();
                    save.ExtraControl.Initialize(null, new SolvatraAccount(docs, settings), null, null);
                    Assert.True(save.ValidateControls());
                    var data = (GoogleDocsAdvancedSaveData)save.GetAdvancedSaveData();
                    Assert.True(data.ConvertDocument);
                    Assert.Empty(data.Collaborators);
                }
                finally
                {
                    RemoveProviders();
                }
            }
        }

        [Fact]
        public void GoogleSites_BrowserEndsTheLoadOfAnAccountWithoutSites()
        {
            using (var store = new GDataStore())
            {
                store.AddAccount("bob@example.com", "secret");
                RemoveProviders();
                var settings = new AccountSettings(AccountType.Jive) { UniqueId = "sitesui-" + Guid.NewGuid().ToString("N"), UserName = "bob@example.com", ServiceProvider = "GoogleSites" };
                AbstractServiceProvider.AddAccount(settings, new NetworkCredential("bob@example.com", "secret"));
                // The browser tells that the account has no sites.
                var timer = new Timer { Interval = 50 };
                // Every 50 ms, while Pump runs the message loop, any open message box is answered
                // OK so the load can finish.
                timer.Tick += (s, e) => { foreach (Form box in MessageBoxes.Open()) box.DialogResult = DialogResult.OK; };
                timer.Start();
                try
                {
                    using (var form = new Form())
                    {
                        var browser = Browse(form);
                        // SearchEnabled turning true is taken as the end of the browser's load;
                        // the account node must then have no children.
                        Pump(() => browser.SearchEnabled);
                        Assert.Empty(browser.NavigationTree.Nodes[0].Nodes[0].Nodes);
                    }
                }
                finally
                {
                    timer.Dispose();
                    RemoveProviders();
                }
            }
        }
    }
}
