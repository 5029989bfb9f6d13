/*
 * A list view row tied to one file's metadata, letting the user rename, delete or pin the file in
 * the offline cache from a context menu. Attach hooks the owning list view's label edit, which
 * feeds RenameItem; that runs the provider rename under a wait form and then updates the stored
 * name. Deletion asks for confirmation, runs the provider delete, removes the row and raises
 * OnFileDeleted. Each action first raises a Before event that handlers can cancel, and rename and
 * delete are refused while the file has an open document state. The context menu is built once,
 * and its item states are refreshed on every access.
 */
using System;
using System.Windows.Forms;
using SolvaTra.Common.Core;
using SolvaTra.Common.Events;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Offline;
using SolvaTra.Common.Utilities;
using SolvaTra.Resources;

namespace SolvaTra.Common.Interfaces.FileBrowser
{
    public class SolvaTraFileListItem : ListViewItem
    {
        /// <summary>
        /// Sets the same rename and delete flags as the constructor and adds a tooltip of the
        /// account name and, on a second line, the provider display name in parentheses.
        /// </summary>
        public static SolvaTraFileListItem GetDefault(SolvaTraFileMetadata fileMetadata)
        {
            var retVal = new SolvaTraFileListItem(fileMetadata);

            retVal.ToolTipText = string.Format("{0}{1}({2})", fileMetadata.Provider.AccountName, Environment.NewLine, fileMetadata.Provider.DisplayName);
            retVal.CanDeleteFile = true;
            retVal.CanRenameFile = fileMetadata.Provider.Capabilities.CanRenameFiles;

            return retVal;
        }

        #region Events
        /// <summary>
        /// Handlers may set Cancel to stop the action; with no subscribers the action goes ahead.
        /// </summary>
        public event EventHandler<CancelEventArgs> BeforeRename;
        public event EventHandler<CancelEventArgs> BeforeDelete;
        public event EventHandler<CancelEventArgs> BeforeMakeAvailableOffline;
        #endregion

        #region Public Properties

        /// <summary>
        /// Set by the constructor; its Name is changed in place after a successful label edit.
        /// </summary>
        public SolvaTraFileMetadata FileMetadata { get; protected set; }

        /// <summary>
        /// Read on each context menu access to enable the delete item.
        /// </summary>
        public bool CanDeleteFile { get; set; }

        /// <summary>
        /// Only gates the rename menu item; that item exists only when the provider can rename
        /// files.
        /// </summary>
        public bool CanRenameFile { get; set; }

        #endregion
        
        public SolvaTraFileListItem(SolvaTraFileMetadata fileMetadata)
        {
            // Checked first because the provider capabilities are read from the metadata right
            // after.
            ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");

            FileMetadata = fileMetadata;
            CanRenameFile = fileMetadata.Provider.Capabilities.CanRenameFiles;
            CanDeleteFile = true;
        }
        /// <summary>
        /// Every item attached to the same view receives every label edit there; the handler
        /// filters by item index. Attaching twice subscribes twice.
        /// </summary>
        public virtual void Attach(ListView listView)
        {
            listView.AfterLabelEdit += ListView_AfterLabelEdit;
        }

        #region context menu
        /// <summary>
        /// Created lazily by the ContextMenu getter; _renameItem stays null when the provider
        /// cannot rename files.
        /// </summary>
        protected ContextMenu _contextMenu;
        protected MenuItem _alwaysKeepInCacheItem;
        protected MenuItem _deleteItem;
        protected MenuItem _renameItem;

        protected virtual ContextMenu ContextMenu
        {
            get
            {
                // The item set is fixed at first build, so later capability changes neither add
                // nor remove items.
                if (_contextMenu == null)
                {
                    _contextMenu = new ContextMenu();

                    if (FileMetadata.Provider.Capabilities.CanRenameFiles)
                    {
                        _renameItem = new MenuItem(GalriTo.Instance.GetStringResource("SolvaTraFileListViewItem_Rename_Label"));
                        _renameItem.Click += RenameFileMenuItemClick;

                        // This initial state is overwritten by the refresh below on the same
                        // access.
                        if (!CanRenameFile)
                        {
                            _renameItem.Enabled = false;
                        }

                        _contextMenu.MenuItems.Add(_renameItem);
                    }

                    _deleteItem = new MenuItem(GalriTo.Instance.GetStringResource("SolvaTraFileListViewItem_Delete_Label"));
                    _deleteItem.Click += DeleteFileMenuItemClick;

                    if (!CanDeleteFile)
                    {
                        _deleteItem.Enabled = false;
                    }

                    _contextMenu.MenuItems.Add(_deleteItem);

                    _alwaysKeepInCacheItem = new MenuItem(GalriTo.Instance.GetStringResource("SolvaTraFileListViewItem_AlwaysKeepInCache_Label"));
                    _alwaysKeepInCacheItem.Click += AlwaysKeepInCacheItem_Click;
                    _contextMenu.MenuItems.Add(_alwaysKeepInCacheItem);
                }

                // This block runs on every access, not only on first build, so the enabled and
                // checked states follow the current connection status and cache marks. Items
                // disabled here are enabled again once back online.
                _alwaysKeepInCacheItem.Visible = SolvaTraCachingManager.Instance.IsSupportOfflineMode;

                // While offline all three items are disabled, regardless of the CanDelete and
                // CanRename flags.
                if (SolvaTraCachingManager.Instance.CurrentStatus == ServerStatuses.Offline)
                {
                    _deleteItem.Enabled = false;
                    
                    if (_renameItem != null)
                    {
                        _renameItem.Enabled = false;
                    }

                    _alwaysKeepInCacheItem.Enabled = false;
                }
                else
                {
                    _deleteItem.Enabled = CanDeleteFile;

                    if (_renameItem != null)
                    {
                        _renameItem.Enabled = CanRenameFile;
                    }

                    _alwaysKeepInCacheItem.Enabled = true;

                    // The check mark is only refreshed while online, so offline it keeps its last
                    // value.
                    _alwaysKeepInCacheItem.Checked =
                        SolvaTraCachingManager.Instance.IsFileMarkedPermanent(FileMetadata);
                }

                return _contextMenu;
            }
        }

        /// <summary>
        /// Raises BeforeMakeAvailableOffline and toggles the cache mark unless a handler cancels.
        /// </summary>
        private void AlwaysKeepInCacheItem_Click(object sender, EventArgs e)
        {
            if (BeforeMakeAvailableOffline != null)
            {
                var cancelEventArgs = new CancelEventArgs();

                BeforeMakeAvailableOffline(this, cancelEventArgs);

                if (cancelEventArgs.Cancel)
                {
                    return;
                }
            }

            ToggleCacheState();
        }

        /// <summary>
        /// Returns false for a null or empty name, a cancelled BeforeRename, a provider result of
        /// false, or a provider exception; only the exception case shows an error.
        /// FileMetadata.Name is not changed here; ListView_AfterLabelEdit does that after a true
        /// result.
        /// </summary>
        public bool RenameItem(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            bool success = false;

            if (BeforeRename != null)
            {
                CancelEventArgs cancelArgs = new CancelEventArgs();
                BeforeRename(this, cancelArgs);

                if (cancelArgs.Cancel)
                {
                    return false;
                }
            }

            // The progress text is formatted with the current, old name; success is only set
            // inside the action, so a thrown exception leaves it false.
            var exception = WaitFormHandler.RunWithWaitForm(String.Format(GalriTo.Instance.GetStringResource("SolvaTraFileListViewItem_RenameProcess_Progress_Text"), FileMetadata.Name), () =>
                                                        {
                                                            var retVal = FileMetadata.Provider.RenameFile(FileMetadata, name);
                                                            if (retVal)
                                                            {
                                                                success = true;
                                                            }
                                                        });
            if (exception != null)
            {
                MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource("SolvaTraFileListViewItem_RenameProcess_Error_Message"), exception.Message);
            }

            // OnFileRenamed is raised only when the rename succeeded; the return value says the
            // same.
            if (success && OnFileRenamed != null)
            {
                OnFileRenamed(FileMetadata, name);
            }
            

            return success;
        }

        #endregion

        /// <summary>
        /// Shows the lazily built menu over the list view this row belongs to, with the location
        /// taken relative to that control.
        /// </summary>
        public void ShowContextMenu(System.Drawing.Point location)
        {
            ContextMenu.Show(ListView, location);
        }

        public event Action<SolvaTraFileMetadata> OnFileDeleted;
        /// <summary>
        /// When raised from a label edit, the metadata still carries the old name and the string is
        /// the new one.
        /// </summary>
        public event Action<SolvaTraFileMetadata, string> OnFileRenamed;

        #region Private Context Menu Event Handlers
        protected void DeleteFileMenuItemClick(object sender, EventArgs e)
        {
            DeleteFile();
        }

        protected void RenameFileMenuItemClick(object sender, EventArgs e)
        {
            // A file with an open document state cannot be renamed; the label edit is not started.
            if (DocumentState.GetByMetadata(FileMetadata) != null)
            {
                MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource("SolvaTraFileListViewItem_AlreadyOpenForEdit_Error_Message"));
                return;
            }
            
            BeginEdit();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Order: open-document check, confirmation, BeforeDelete, provider delete, row removal,
        /// then OnFileDeleted. BeforeDelete handlers therefore only run after the user agreed, and
        /// only a No answer stops here.
        /// </summary>
        private void DeleteFile()
        {
            if (DocumentState.GetByMetadata(FileMetadata) != null)
            {
                MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource("SolvaTraFileListViewItem_AlreadyOpenForEdit_Cannot_Delete_Error_Message"));
                return;
            }

            var confirmRemove = MessageBoxHandler.ShowQuestion(
                GalriTo.Instance.GetStringResource(
                    "SolvaTraFileListViewItem_Remove_Confirm_Message"), FileMetadata.Name);

            if (confirmRemove == DialogResult.No)
            {
                return;
            }

            if (BeforeDelete != null)
            {
                CancelEventArgs cancelArgs = new CancelEventArgs();
                BeforeDelete(this, cancelArgs);

                if (cancelArgs.Cancel)
                {
                    return;
                }
            }

            var exception = WaitFormHandler.RunWithWaitForm(
                String.Format(GalriTo.Instance.GetStringResource("SolvaTraFileListViewItem_Wait_Form_Remove_Label"), FileMetadata.Name),
                () =>
                {
                    FileMetadata.Provider.DeleteFile(FileMetadata, false);
                });
            if (exception != null)
            {
                MessageBoxHandler.ShowError(
                    GalriTo.Instance.GetStringResource(
                        "SolvaTraFileListViewItem_Error_Message_Title"), exception.Message);
                // On failure the row stays in the list and OnFileDeleted is not raised.
                return;
            }

            // This removes this item from the list, whatever is selected.
            CommonUtilities.InvokeAction(ListView, () => Remove());

            if (OnFileDeleted != null)
            {
                OnFileDeleted(FileMetadata);
            }
        }

        /// <summary>
        /// The current mark is read from the caching manager rather than from the menu check, then
        /// flipped, and the check is set to match.
        /// </summary>
        private void ToggleCacheState()
        {
            var isMarkedPermanent = SolvaTraCachingManager.Instance.IsFileMarkedPermanent(FileMetadata);

            if (isMarkedPermanent)
            {
                SolvaTraCachingManager.Instance.MarkPermanent(FileMetadata, false);
                _alwaysKeepInCacheItem.Checked = false;
            }
            else
            {
                SolvaTraCachingManager.Instance.MarkPermanent(FileMetadata, true);
                _alwaysKeepInCacheItem.Checked = true;
            }
        }

        /// <summary>
        /// e.Item is an index into the view's items, so only the row being edited acts. A null
        /// label, such as from an edit the user abandoned, makes RenameItem return false.
        /// </summary>
        private void ListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (ListView != null && ListView.Items[e.Item] == this)
            {
                bool isSuccess = false;
                try
                {
                    isSuccess = RenameItem(e.Label);

                    if (isSuccess)
                    {
                        // An open document state holds its own metadata, so its name is updated as
                        // well to keep both in step.
                        var cachedDocumentState = DocumentState.GetByMetadata(FileMetadata);
                        if (cachedDocumentState != null)
                        {
                            cachedDocumentState.FileMetadata.Name = e.Label;
                        }

                        FileMetadata.Name = e.Label;
                    }
                }
                catch (Exception exception)
                {
                    // Any exception is logged and treated as a failed rename, so it cancels the
                    // edit below.
                    LoggerManager.Logger.Error("SolvaTraFileListItem.ListView_AfterLabelEdit failed", exception);
                }

                if (!isSuccess)
                {
                    // Cancelling the edit makes the list view keep the old label text.
                    e.CancelEdit = true;
                }

            }
        }
        #endregion
    }
}
