/*
 * UI tests of the file browser over an account that ProviderUITests.WithVelnoDor sets up and
 * passes in with a folder. The first test uploads two files and waits through ProviderUITests.Pump
 * until the navigation tree has loaded. It then selects a folder and checks the list's type
 * filter, sorting, refused rename and delete through the context menu. The second test closes one
 * browser while it may still be loading and shows that the next browser still enables search.
 * Protected ListView handlers and a private context-menu field are reached through reflection, and
 * a WinForms timer answers the modal confirmation box.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Objects;
using Xunit;

namespace SolvaTra.Tests
{
    /// <summary>
    /// The file browser (013) over a VelnoDor account on the server stand-in, as the open and
    /// save dialogs show it.
    /// </summary>
    [Collection("Environment")]
    public class FileBrowserTests
    {
        [Fact]
        public void Browser_ListsTheAccountsFolders_ShowsTheSelectedFoldersFilesOfTheFilteredTypes_SortsThem_RefusesARenameTheProviderCannotDo_AndDeletesThroughIt()
        {
            ProviderUITests.WithVelnoDor((ann, folder, plan) =>
            {
                // The files are written to a throwaway folder only so they can be uploaded. The
                // folder is removed at once because the account keeps its own copies.
                string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "browser-" + Guid.NewGuid().ToString("N"))).FullName;
                foreach (string name in new[] { "memo.docx", "sheet.xlsx" })
                {
                    File.WriteAllText(Path.Combine(dir, name), "x");
                    ann.UploadFile(Path.Combine(dir, name), name, folder, false);
                }
                Directory.Delete(dir, true);
                using (var form = new Form())
                {
                    // Browsing filters on WordDocumentX, so the sheet.xlsx uploaded above must not
                    // appear in the list.
                    var browser = ProviderUITests.Browse(form, OfficeFileType.WordDocumentX);

                    // A user node per account name, a service node per account, its folders beneath.
                    TreeNode service = browser.NavigationTree.Nodes.Cast<TreeNode>().Single().Nodes.Cast<TreeNode>().Single();
                    // Folder nodes load asynchronously, so the test waits for Shared before it
                    // reads the children.
                    ProviderUITests.Pump(() => service.Nodes.Cast<TreeNode>().Any(n => n.Text == "Shared"));
                    // Favorites and Recent Documents must come first, ahead of the account's own
                    // folders.
                    Assert.Equal(new[] { "Favorites", "Recent Documents" }, service.Nodes.Cast<TreeNode>().Take(2).Select(n => n.Text));
                    TreeNode shared = service.Nodes.Cast<TreeNode>().Single(n => n.Text == "Shared");
                    shared.Expand();
                    // Expanding Shared loads its children, and Reports must be the only child.
                    ProviderUITests.Pump(() => shared.Nodes.Count == 1 && shared.Nodes[0].Text == "Reports");

                    // Selecting the folder lists its Word files (the filter drops the workbook).
                    browser.NavigationTree.SelectedNode = shared.Nodes[0];
                    // The list is found by control name, searching the nested controls as well.
                    var list = (ListView)browser.Controls.Find("listView", true).Single();
                    ProviderUITests.Pump(() => list.Items.Count == 2);
                    // Before any sort, plan.docx from the account setup comes before the uploaded
                    // memo.docx.
                    Assert.Equal(new[] { "plan.docx", "memo.docx" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

                    // A header click sorts by name; VelnoDor files are renamed on its site, so a label edit is refused.
                    typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new ColumnClickEventArgs(0) });
                    // Clicking column 0 sorts by name in ascending order, which swaps the two
                    // rows.
                    Assert.Equal(new[] { "memo.docx", "plan.docx" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                    var edit = new LabelEditEventArgs(0);
                    // The browser's handler sets CancelEdit on the raised event, which is how a
                    // refused rename shows.
                    typeof(ListView).GetMethod("OnBeforeLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { edit });
                    Assert.True(edit.CancelEdit);

                    // "Delete" on the selected row: confirmed, deleted through the provider, the row goes.
                    var item = (SolvaTra.FileBrowser.Base.SolvaTraDocumentListItem)list.Items[0];
                    // The row is selected so that the menu command acts on it.
                    item.Selected = true;
                    var messages = new System.Collections.Generic.List<string>();
                    // The confirmation box is modal and blocks PerformClick. A WinForms timer
                    // still ticks inside the modal loop, so it records the text of each open box
                    // and answers Yes.
                    var timer = new System.Windows.Forms.Timer { Interval = 50 };
                    timer.Tick += (s, e) => { foreach (Form f in MessageBoxes.Open()) { messages.Add(MessageBoxes.TextOf(f)); f.DialogResult = DialogResult.Yes; } };
                    timer.Start();
                    ((ContextMenu)typeof(SolvaTra.FileBrowser.Base.SolvaTraDocumentListItem).GetField("_contextMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(item)).MenuItems[0].PerformClick();
                    // The timer is disposed right after the click returns, so it cannot answer a
                    // later dialog.
                    timer.Dispose();
                    // Exactly one confirmation is shown, which names the file on the selected row.
                    Assert.Equal(new[] { "Are you sure you want to delete the local copy of 'memo.docx'?" }, messages);
                    Assert.Equal(new[] { "plan.docx" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                    // The provider's listing shows that the delete reached the account. sheet.xlsx
                    // stays, because it was only filtered out of view.
                    Assert.Equal(new[] { "plan.docx", "sheet.xlsx" }, ann.GetFilesList(folder).Select(f => f.Name));
                }
            });
        }

        [Fact]
        public void Browser_ClosedWhileLoading_LeavesTheNextBrowsersSearchOpen()
        {
            ProviderUITests.WithVelnoDor((ann, folder, plan) =>
            {
                using (var first = new Form())
                {
                    // This browser is disposed right after it opens, while its folders may still
                    // be loading.
                    ProviderUITests.Browse(first, OfficeFileType.WordDocumentX);
                }
                using (var form = new Form())
                {
                    var browser = ProviderUITests.Browse(form, OfficeFileType.WordDocumentX);
                    // Waits until search becomes enabled, which shows that the earlier browser's
                    // closing did not disable it.
                    ProviderUITests.Pump(() => browser.SearchEnabled);
                }
            });
        }
    }
}
