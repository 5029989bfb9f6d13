using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows.Forms;
using IconsManager;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.FileBrowser.Base;
using SolvaTra.FileBrowser.Controls;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class FileBrowserTests
    {
        private sealed class Icons : SolvaTraIconsManager
        {
            protected override Image GetIconForServiceProvider(ISolvaTraServiceProvider p) => LoadingImage;
        }

        /// <summary>A storage account with two folders; it records renames and deletes.</summary>
        private sealed class Drive : RealProxy, ISolvaTraNodesProvider, IProviderUIManager
        {
            public readonly ISolvaTraServiceProvider P;
            public readonly List<string> Calls = new List<string>();
            private readonly Dictionary<string, string[]> _files = new Dictionary<string, string[]> { { "Letters", new[] { "b.docx", "a.docx", "c.xlsx" } }, { "Reports", new[] { "r.docx" } } };
            private readonly SolvaTraProviderCapabilities _capabilities = new SolvaTraProviderCapabilities { CanRenameFiles = true };
            private readonly Icons _icons = new Icons();

            public Drive() : base(typeof(ISolvaTraServiceProvider)) { P = (ISolvaTraServiceProvider)GetTransparentProxy(); }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                switch (call.MethodName)
                {
                    case "get_UniqueId": result = "drive"; break;
                    case "get_DisplayName": result = "Drive"; break;
                    case "get_AccountName": result = "ann"; break;
                    case "get_Capabilities": result = _capabilities; break;
                    case "get_IconsManager": result = _icons; break;
                    case "get_UIManager": result = this; break;
                    case "Equals": result = ReferenceEquals(P, call.Args[0]); break;
                    case "GetFilesList":
                        var folder = (SolvaTraFolder)call.Args[0];
                        result = _files[folder.UniqueId].Select(n => new SolvaTraFileMetadata(P) { UniqueId = folder.UniqueId + "/" + n, Uri = "drive:" + n, Name = n,
                            FileType = n.EndsWith("docx") ? OfficeFileType.WordDocumentX : OfficeFileType.ExcelSpreadsheetX }).ToList();
                        break;
                    case "RenameFile":
                    case "DeleteFile":
                        lock (Calls) Calls.Add(call.MethodName + " " + ((SolvaTraFileMetadata)call.Args[0]).UniqueId + " " + call.Args[1]);
                        result = call.MethodName == "RenameFile" ? (object)true : null;
                        break;
                    case "IsDefinedBySettings": result = false; break;
                }

                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }

            public void InitializeServiceNode(TreeNode serviceNode, SolvatraAccount account, ISolvaTraFileBrowser fileBrowser) => serviceNode.ToolTipText = account.AccountName;
            public void GetFolderNodesAsync(SolvatraAccount account, ISolvaTraFileBrowser browser, Action<TreeNode> done) => ThreadPool.QueueUserWorkItem(_ =>
                done(new TreeNode("root", _files.Keys.OrderBy(k => k).Select(k => (TreeNode)new FolderNode(new SolvaTraFolder(k, P) { Name = k }, account, browser)).ToArray())));
            public SolvaTraDocumentListItem GetDocumentListItem(SolvaTraFileMetadata file, SolvaTraFolder folder, SolvatraAccount account) => SolvaTraDocumentListItem.GetDefault(file, folder, account);
            public IPopupNotifier GetPopupNotifier() => null;
            public ISolvaTraNodesProvider GetNodesProvider() => this;
            public SolvaTraFileBrowserColumn[] GetFileListExtraColumns(SolvaTraFolder folder) => new[] { new SolvaTraFileBrowserColumn("Folder", 60, f => folder.Name) };
            public SolvaTra.Common.Controls.CollaboratorsControl GetCollaboratorsControl(SolvaTraFileMetadata file) => null;
            public bool ValidateOpenFile(SolvaTraFileMetadata file, SolvatraAccount account) => true;
            public bool ValidateCoAuthoring(SolvaTraFileMetadata file) => true;
            public SolvaTra.UI.Comments.AbstractCommentsControl GetCommentsControl(SolvaTraFileMetadata file) => null;
            public SolvaTra.Common.Controls.SaveAdvancedControls.SaveAdvancedControls GetSaveAdvancedControls() => null;
        }

        private sealed class FolderNode : SolvaTraNode
        {
            public FolderNode(SolvaTraFolder folder, SolvatraAccount account, ISolvaTraFileBrowser browser) : base(folder, null, account, browser) { Text = folder.Name; }
            public override bool CanDrag { get; set; }
            public override bool CanDrop { get; set; }
            public override bool IsPremiumFolder => false;
            public override bool IsFileContainer => true;
            public override bool CanDropObject(object droppedItem) => false;
            public override void ExpandNode() { }
            public override List<SolvaTraFileMetadata> LoadFiles() => Account.GetFilesList(Folder);
            public override void ShowContextMenu(Control control, Point location) { }
            public override void Selected() { }
        }

        private static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(condition());
        }

        [Fact]
        public void Browser_ListsTheFoldersOfEachAccount_ShowsTheFilesOfTheSelectedFolder_AndRenamesAndDeletesThroughTheProvider()
        {
            var drive = new Drive();
            ISolvaTraServiceProvider[] others = ServiceProviderFactory.GetAllProviderInstances();
            foreach (var p in others) ServiceProviderFactory.RemoveProviderInstance(p);
            ServiceProviderFactory.AddProviderInstance(drive.P);
            try
            {
                using (var form = new Form { Size = new Size(700, 400) })
                {
                    var browser = new SolvaTraFileBrowser { Dock = DockStyle.Fill };
                    form.Controls.Add(browser);
                    form.Show();
                    browser.Init(new Accounts(), new List<OfficeFileType> { OfficeFileType.WordDocumentX }, false);

                    // BestFit: a user node per account name, a service node per account, its folders beneath.
                    TreeNode service = browser.NavigationTree.Nodes.Cast<TreeNode>().Single().Nodes[0];
                    Until(() => service.Nodes.Count == 2 && service.Nodes[0] is FolderNode);
                    Assert.Equal(new[] { "ann", "Drive", "Letters", "Reports" }, new[] { browser.NavigationTree.Nodes[0].Text, service.Text, service.Nodes[0].Text, service.Nodes[1].Text });

                    // Selecting a folder lists its Word files (the filter drops the workbook).
                    browser.NavigationTree.SelectedNode = service.Nodes[0];
                    var list = (ListView)browser.Controls.Find("listView", true).Single();
                    Until(() => list.Items.Count == 2);
                    Assert.Equal(new[] { "b.docx", "a.docx" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                    Assert.Equal(new[] { "Name", "Date Modified", "Folder" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                    Assert.Equal("Letters", list.Items[0].SubItems[2].Text);

                    // Header click sorts by name; a label edit renames through the provider.
                    typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new ColumnClickEventArgs(0) });
                    Assert.Equal(new[] { "a.docx", "b.docx" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                    var edit = new LabelEditEventArgs(0, "z.docx");
                    typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { edit });
                    Assert.False(edit.CancelEdit);
                    var item = (SolvaTraDocumentListItem)list.Items[0];
                    Assert.Equal("z.docx", item.FileMetadata.Name);

                    // "Delete local copy" on the selected row: confirmed, deleted through the provider, the row goes.
                    item.Selected = true;
                    SolvaTraFileMetadata deleted = null;
                    browser.OnFileDeleted += f => deleted = f;
                    var timer = new System.Windows.Forms.Timer { Interval = 50 };
                    timer.Tick += (s, e) => { foreach (Form f in MessageBoxes.Open()) f.DialogResult = DialogResult.Yes; };
                    timer.Start();
                    var menu = (ContextMenu)typeof(SolvaTraDocumentListItem).GetField("_contextMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(item);
                    menu.MenuItems[0].PerformClick();
                    timer.Dispose();
                    Assert.Equal(new[] { "RenameFile Letters/a.docx z.docx", "DeleteFile Letters/a.docx False" }, drive.Calls);
                    Assert.Same(item.FileMetadata, deleted);
                    Assert.Equal(new[] { "b.docx" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                    Assert.Null(browser.NavigationTree.Nodes[0].Nodes[0].Nodes.Cast<FolderNode>().First().Account.GetDocumentMetaDataFromUri("drive:a.docx"));
                }
            }
            finally
            {
                ServiceProviderFactory.RemoveProviderInstance(drive.P);
                foreach (var p in others) ServiceProviderFactory.AddProviderInstance(p);
            }
        }
    }
}
