using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using GoogleDocsServiceProvider;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.FileBrowser.Base;
using SolvaTra.ServiceProviders;
using Solvatra.Providers.ServiceProviders.Google.GoogleDocs.Account;
using Solvatra.Providers.ServiceProviders.Google.GoogleDocs.UIManager;
using Solvatra.Providers.ServiceProviders.VelnoDor;
using Solvatra.Providers.ServiceProviders.VelnoDor.UIManager;
using Xunit;

namespace SolvaTra.Tests
{
    /// <summary>
    /// The providers' UI managers (001, 003-005): popup notifier, folder tree nodes, save extras
    /// against the VelnoDor server and GData store stand-ins.
    /// </summary>
    [Collection("Environment")]
    public class ProviderUITests
    {
        private sealed class Browser : ISolvaTraFileBrowser
        {
            public readonly TreeView Tree = new TreeView { ImageList = new ImageList() };
            public Browser() { Tree.CreateControl(); var h = Tree.Handle; }
            public bool LockNavigation { get; set; }
            public TreeView NavigationTree { get { return Tree; } }
            public void InvokeAction(Action uiAction) { Tree.Invoke(uiAction); }
            public void AddImageToNavigationTree(string imageKey, Image image) { if (!Tree.ImageList.Images.ContainsKey(imageKey)) Tree.ImageList.Images.Add(imageKey, image); }
            public void DeleteSelectedFolder() { Tree.SelectedNode.Remove(); }
            public void ClearFilesList() { }
            public void NodeSelected(TreeNode node) { Tree.SelectedNode = node; }
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 15000) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            Assert.True(done());
        }

        private static void WithVelnoDor(Action<VelnoDorServiceProvider, SolvaTraFolder, SolvaTraFileMetadata> test)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string dataDir = Path.Combine(Path.GetTempPath(), "velnoui-" + Guid.NewGuid().ToString("N"));
            string exe = Path.Combine(RepoPaths.Root, "stubs", "VelnoDorServer", "bin", "Debug", "net48", "VelnoDorServer.exe");
            var server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" \"ann:pw1:Ann Lee\"", exe, port, dataDir)) { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                server.StandardOutput.ReadLine();
                server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
                var settings = (System.Configuration.ApplicationSettingsBase)typeof(VelnoDorServiceProvider).Assembly
                    .GetType("Solvatra.Providers.ServiceProviders.VelnoDor.Properties.Settings").GetProperty("Default").GetValue(null);
                settings["ServiceUrl"] = "http://127.0.0.1:" + port;
                var credential = new NetworkCredential("ann", "pw1");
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
                server.Kill();
                server.WaitForExit();
                Directory.Delete(dataDir, true);
            }
        }

        [Fact]
        public void VelnoDor_PopupNotifierShowsAndCloses_NodesProviderBuildsWorkspaceAndFolderNodes()
        {
            WithVelnoDor((ann, folder, file) =>
            {
                var notifier = (AlertControlPopupNotifier)ann.UIManager.GetPopupNotifier();
                notifier.Show("Connection to the server is working", 300);
                Assert.True(notifier.Popup.Visible);
                Pump(() => notifier.Popup.IsDisposed);

                var browser = new Browser();
                TreeNode root = null;
                ann.UIManager.GetNodesProvider().GetFolderNodesAsync(new SolvatraAccount(ann, null), browser, node => root = node);
                Pump(() => root != null);
                Assert.Equal(new[] { "Favorites", "Recent Documents" }, root.Nodes.Cast<TreeNode>().Take(2).Select(n => n.Text));
                var shared = (VelnoDorWorkspaceNode)root.Nodes.Cast<TreeNode>().Single(n => n.Text == "Shared");
                browser.Tree.Nodes.Add(shared);
                shared.ExpandNode();
                Pump(() => shared.Nodes.OfType<VelnoDorFolderNode>().Any());
                var reports = shared.Nodes.OfType<VelnoDorFolderNode>().Single();
                Assert.Equal("Reports", reports.Text);
                Assert.Equal(new[] { "plan.docx" }, reports.LoadFiles().Select(f => f.Name));
            });
        }

        [Fact]
        public void GoogleDocs_NodesProviderBuildsTheDocListTree_SaveControlsConvertForAPlainAccount()
        {
            using (var store = new GDataStore())
            {
                store.AddAccount("ann@example.com");
                var settings = new AccountSettings(AccountType.Jive) { UniqueId = "docsui-" + Guid.NewGuid().ToString("N"), UserName = "ann@example.com", ServiceProvider = "GoogleDocs" };
                var docs = AbstractServiceProvider.AddAccount(settings, new NetworkCredential("ann@example.com", "pw"));
                docs.CreateFolder("Reports", (SolvaTraFolder)null);

                var browser = new Browser();
                TreeNode root = null;
                docs.UIManager.GetNodesProvider().GetFolderNodesAsync(new SolvatraAccount(docs, settings), browser, node => root = node);
                Pump(() => root != null);
                var docList = root.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("[doclist]", docList.Text);
                Assert.Equal(new[] { "Reports" }, docList.Nodes.Cast<SolvaTraNode>().Select(n => n.Folder.Name));

                var save = ((GoogleDocsUIManager)docs.UIManager).GetSaveAdvancedControls();
                save.ExtraControl.Initialize(null, new SolvatraAccount(docs, settings), null, null);
                Assert.True(save.ValidateControls());
                var data = (GoogleDocsAdvancedSaveData)save.GetAdvancedSaveData();
                Assert.True(data.ConvertDocument);
                Assert.Empty(data.Collaborators);
            }
        }
    }
}
