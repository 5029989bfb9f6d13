/*
 * A list-view row for one file of an account folder, holding the file's metadata, the account and
 * the folder. Its constructor builds a one-entry context menu, which ShowContextMenu opens over
 * the owning ListView. Choosing the entry checks the account, asks for confirmation, runs
 * DeleteAsync under a wait form and then raises OnFileDeleted. DeleteAsync deletes through the
 * provider, takes the row out of its list and, when a folder is set, drops the file from the
 * account cache and from the folder's file list.
 */
using SolvaTra.Common;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.FileBrowser.Interfaces;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolvaTra.FileBrowser.Base
{
    public class SolvaTraDocumentListItem : ListViewItem
    {
        public IToolbar Toolbar { get; set; }

        public SolvatraAccount SolvatraAccount { get; set; }
        public SolvaTraFileMetadata FileMetadata { get; set; }
        public SolvaTraFolder Folder { get; set; }
        /// <summary>
        /// Built once in the constructor, so ShowContextMenu can use it on every instance.
        /// </summary>
        private ContextMenu _contextMenu;

        /// <summary>
        /// Raised with FileMetadata at the end of DeleteFromDiskClicked, after the wait form
        /// returns; with no subscriber it is skipped.
        /// </summary>
        public event Action<SolvaTraFileMetadata> OnFileDeleted;

        /// <summary>
        /// Filled from the provider's capabilities in GetDefault; RenameItem does not read it.
        /// </summary>
        public bool CanRenameFile { get; set; }

        /// <summary>
        /// The plain row for a file: its name, renamable when the account's provider can rename.
        /// </summary>
        public static SolvaTraDocumentListItem GetDefault(SolvaTraFileMetadata fileMetadata, SolvaTraFolder folder, SolvatraAccount account)
        {
            return new SolvaTraDocumentListItem(folder)
            {
                Text = fileMetadata.Name,
                FileMetadata = fileMetadata,
                SolvatraAccount = account,
                CanRenameFile = account.ServiceProvider.Capabilities.CanRenameFiles
            };
        }

        /// <summary>
        /// Renames the file through the account's provider; false for an empty name or a refusal.
        /// </summary>
        public bool RenameItem(string name)
        {
            // The null-or-empty check short-circuits, so such a name never reaches the provider:
            // RenameItem("") returns false and leaves Name as it was.
            if (string.IsNullOrEmpty(name) || !SolvatraAccount.ServiceProvider.RenameFile(FileMetadata, name))
                return false;
            // The local name changes only after the provider reports success.
            FileMetadata.Name = name;
            return true;
        }

        public SolvaTraDocumentListItem(SolvaTraFolder solvaTraFolder)
        {
            Folder = solvaTraFolder;
            AddContextMenu();
        }

        public void ShowContextMenu(Point location)
        {
            // The item must already belong to a ListView; the location is relative to that
            // control.
            _contextMenu.Show(ListView, location);
        }

        private void AddContextMenu()
        {
            _contextMenu = new ContextMenu();
            MenuItem deleteMenuItem = new MenuItem(Resources.ListViewCaptions.DELETELOCALCOPY);
            deleteMenuItem.Click += (s, e) =>
            {
                DeleteFromDiskClicked();
            };
            _contextMenu.MenuItems.Add(deleteMenuItem);
        }

        private void DeleteFromDiskClicked()
        {
            // A non-null lookup of the file's Uri on the account ends here with a warning, before
            // any confirmation.
            if (SolvatraAccount.GetDocumentMetaDataFromUri(FileMetadata.Uri) != null)
            {
                MessageBox.Show(Resources.ListViewCaptions.ALREADYDELETED, Resources.ListViewCaptions.FAILED, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            DialogResult confirmResult = MessageBox.Show(string.Format(Resources.ListViewCaptions.AREYOUSURE, FileMetadata.Name), Resources.ListViewCaptions.VERIFY, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // With Yes/No buttons, only No cancels; Yes goes on to the delete.
            if (confirmResult == DialogResult.No)
                return;

            // Any exception handed back from the wait-form run is shown with its message.
            Exception ex = WaitFormHandler.RunWithWaitForm(string.Format(Resources.ListViewCaptions.OPENING, FileMetadata.Name), DeleteAsync);
            if (ex != null)
            {
                MessageBox.Show(Resources.ListViewCaptions.FAILED + ex.Message, Resources.ListViewCaptions.FAILED, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            if (OnFileDeleted != null)
                OnFileDeleted(FileMetadata);
        }

        private void DeleteAsync()
        {
            SolvatraAccount.ServiceProvider.DeleteFile(FileMetadata, false);

            // DeleteAsync may run off the UI thread while the wait form shows, so the list is
            // changed through ListView.Invoke when needed. This item leaves the list, whatever is
            // selected.
            Action method = Remove;
            if (ListView.InvokeRequired)
                ListView.Invoke(method);
            else
                method();

            // Without a folder, only the provider delete and the row removal take place.
            if (Folder != null)
            {
                SolvatraAccount.RemoveCachedFile(Folder.UniqueId, FileMetadata.UniqueId);
                Folder.Files.Remove(FileMetadata);
            }
        }
    }
}
