/*
 * Shows one folder of an account's service provider as a node in a file browser's navigation tree.
 * The constructor registers the folder's icon with the browser and takes the drag flag from the
 * provider's folder-move capability. It also builds a two-item context menu; ShowContextMenu
 * re-evaluates the delete item each time the menu opens. The menu handlers call the provider under
 * a wait form, report errors in a message box and keep the folder model and the tree in step. A
 * created folder becomes a selected child node sharing this node's refresh handlers, and a deleted
 * one is removed through the browser.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.FileBrowser.Base;

using SolvaTra.Common.Controls;
using System.Collections.Generic;

namespace Solvatra.Providers.ServiceProviders.Google.Common.GoogleNode
{
    public sealed class GoogleFolderNode : SolvaTraNode
    {
        #region Attributes
        /// <summary>
        /// Browser that owns the tree; used here for icon registration, the navigation lock,
        /// selecting new nodes and removing deleted ones.
        /// </summary>
        private readonly ISolvaTraFileBrowser fileBrowser;
        /// <summary>
        /// Starts as the provider's CanMoveFolders value; the CanDrag setter can override it per
        /// node.
        /// </summary>
        private bool _canDrag;
        /// <summary>
        /// Built once by CreateMenus; item 0 creates a subfolder and item 1 deletes this folder, an
        /// order ShowContextMenu relies on.
        /// </summary>
        private ContextMenu _contextMenu;
        #endregion

        #region Constructor & members
        public GoogleFolderNode(SolvaTraFolder folder,
                                SolvatraAccount account,
                                ISolvaTraFileBrowser parentFileBrowser)
        {
            ArgChecker.AssertArgNotNull(folder, "folder");
            ArgChecker.AssertArgNotNull(account, "account");
            ArgChecker.AssertArgNotNull(parentFileBrowser, "parentFileBrowser");

            var iconsManager = account.ServiceProvider.IconsManager;

            Image image = iconsManager.GetImage(folder);
            // The image's Tag string is used as its key in the browser's image list and as this
            // node's image keys, so the icon must carry a non-null Tag.
            parentFileBrowser.AddImageToNavigationTree(image.Tag.ToString(), image);

            ImageKey = SelectedImageKey = image.Tag.ToString();
            Folder = folder;
            fileBrowser = parentFileBrowser;
            Account = account;
            this._canDrag = this.Account.ServiceProvider.Capabilities.CanMoveFolders;

            if (folder != null)
            {
                Text = folder.Name;
                Name = folder.Name;
            }
            CreateMenus();
        }

        public override bool CanDrag
        {
            get { return _canDrag; }
            set { _canDrag = value; }
        }

        public override bool CanDrop
        {
            // Every folder node accepts drops; assignments to CanDrop are ignored.
            get { return true; }
            set { }
        }

        public override void ExpandNode()
        {
        }

        public override void Selected()
        {
        }
        #endregion

        #region Events
        /// <summary>
        /// Copied to each child node made by CreateNewFolder, so new subfolders report to the same
        /// handlers.
        /// </summary>
        public event EventHandler OnRefreshRequires;

        public override bool IsFileContainer
        {
            get { return true; }
        }
        #endregion

        #region Public methods
        public override void ShowContextMenu(Control control, Point location)
        {
            ArgChecker.AssertArgNotNull(control, "control");
            ArgChecker.AssertArgNotNull(location, "location");

            // While the browser has navigation locked, no menu is shown.
            if (fileBrowser.LockNavigation)
            {
                return;
            }

            // Delete is enabled only when the provider can delete folders and this folder is not
            // the root; index 1 is the delete item added second in CreateMenus.
            _contextMenu.MenuItems[1].Enabled = Account.ServiceProvider.Capabilities.CanDeleteFolders &&
                                                !Folder.IsRoot;
            
            // Show context menu
            _contextMenu.Show(control, location);
        }

        /// <summary>
        /// Returns the folder's own Files list when it has entries; otherwise it asks the provider,
        /// passing null in place of the folder when its UniqueId is null. Returns null when there
        /// is no provider or no folder.
        /// </summary>
        public override List<SolvaTraFileMetadata> LoadFiles()
        {
            if ((Account.ServiceProvider != null) &&
                (Folder != null))
            {
                if (Folder.Files.Count > 0)
                {
                    return Folder.Files;
                }
                else
                {
                    if (Folder.UniqueId == null)
                    {
                        return Account.ServiceProvider.GetFilesList(null);
                    }

                    return Account.ServiceProvider.GetFilesList(Folder);
                }   
            }

            return null;
        }

        public override TreeNode GetTopParentTree()
        {
            // Get topmost directory in this tree.
            TreeNode tn = this;
            // Climbs while the parent is also a folder node, so for a chain root > A > B made only
            // of folder nodes, calling this on B returns root.
            while (tn.Parent != null && tn.Parent is GoogleFolderNode)
            {
                tn = tn.Parent;
            }

            return tn;
        }
        #endregion

        #region Private Members
        private void CreateMenus()
        {
            // Create Context Menus
            _contextMenu = new ContextMenu();
            var menuitemCreateNewFolder = new MenuItem(SolvaTra.Common.Language.Resources.CREATE_NEW_FOLDER);
            var deleteMenu = new MenuItem(SolvaTra.Common.Language.Resources.DELETE_FOLDER);
            menuitemCreateNewFolder.Click += (CreateNewFolder);
            deleteMenu.Click += (DeleteFolder);
            _contextMenu.MenuItems.Add(menuitemCreateNewFolder);
            _contextMenu.MenuItems.Add(deleteMenu);
        }

        /// <summary>
        /// Asks for confirmation with the folder name, then deletes through the provider. The tree
        /// is changed only when no exception came back; on failure the error is logged and shown
        /// and the tree is left as it was.
        /// </summary>
        private void DeleteFolder(object o, EventArgs args)
        {
            var selectedFolder = Folder;

            var questestionResult = MessageBoxHandler.ShowQuestion(SolvaTra.Common.Language.Resources.DELETE_FOLDER_QUESTION, new object[] { selectedFolder.Name });
            if (questestionResult == DialogResult.Yes)
            {
                string status = String.Format(SolvaTra.Common.Language.Resources.DELETE_FOLDER, selectedFolder.Name);
                // RunWithWaitForm hands back the action's exception instead of throwing it, so
                // null here means the delete succeeded.
                Exception ex = WaitFormHandler.RunWithWaitForm(status, () => Account.ServiceProvider.DeleteFolder(selectedFolder));
                if (ex != null)
                {
                    LoggerManager.Logger.ErrorException("Error deleting folder", ex);
                    MessageBoxHandler.ShowError(SolvaTra.Common.Language.Resources.ERROR_DELETING_FOLDER, new object[] { ex.Message });
                    return;
                }

                //remove the selected tree from where it is
                fileBrowser.DeleteSelectedFolder();
            }
        }

        /// <summary>
        /// Prompts for a name and rejects it when a cached subfolder already has it, ignoring case,
        /// so "Docs" clashes with "docs". Otherwise it creates the folder through the provider,
        /// adds it to the model and the tree, and selects the new node.
        /// </summary>
        private void CreateNewFolder(object o, EventArgs args)
        {
            #region Ask user for directory name
            var inputForm = new InputForm(SolvaTra.Common.Language.Resources.TITLE_CREATE_NEW_FOLDER, SolvaTra.Common.Language.Resources.STATUS_CREATE_NEW_FOLDER);
            string newFolderName;
            DialogResult dr = inputForm.ShowDialog(out newFolderName);
            if (dr != DialogResult.OK)
            {
                return;
            }
            #endregion

            if (Folder == null)
            {
                MessageBoxHandler.ShowError(SolvaTra.Common.Language.Resources.CANNOT_CREATE_FOLDER, new object[] { });
                return;
            }
            var parentFolder = Folder;
            var existedFolder = parentFolder.Folders.Any(subFolder => subFolder.Name.Equals(newFolderName, StringComparison.OrdinalIgnoreCase));
            if (existedFolder)
            {
                #region Folder Name Already Exist
                MessageBoxHandler.ShowError(SolvaTra.Common.Language.Resources.CAN_NOT_CREATE_FOLDER_ALREADY_EXIST, new object[] { });
                #endregion
            }
            else
            {
                #region Create New Folder
                SolvaTraFolder createdFolder = null;
                // The lambda assigns createdFolder inside the wait form's action; the variable is
                // read only after RunWithWaitForm returns.
                Exception ex = WaitFormHandler.RunWithWaitForm(
                    string.Format(SolvaTra.Common.Language.Resources.CREATE_NEW_FOLDER_STATUS, newFolderName),
                    () => createdFolder = Account.ServiceProvider.CreateFolder(newFolderName, parentFolder));
                if (ex != null)
                {
                    LoggerManager.Logger.Error("Error creating a directory", ex);
                    MessageBoxHandler.ShowError(SolvaTra.Common.Language.Resources.CAN_NOT_CREATE_FOLDER, new object[] { ex.Message });
                    return;
                }
                // A null result without an exception is also treated as failure, and nothing is
                // added to the model or the tree.
                if (createdFolder == null)
                {
                    LoggerManager.Logger.Debug("Error creating a directory: CREATE FOLDER returned null.");
                    MessageBoxHandler.ShowError(SolvaTra.Common.Language.Resources.CAN_NOT_CREATE_FOLDER, new object[] { });
                    return;
                }

                if (Folder != null)
                {
                    // Keeping the cached Folders list in step lets later duplicate-name checks see
                    // the new folder.
                    Folder.Folders.Add(createdFolder);
                }

                var folderNode = new GoogleFolderNode(createdFolder, Account, fileBrowser);
                // Passing the same handler list means a refresh request from the child reaches
                // this node's subscribers.
                folderNode.OnRefreshRequires = OnRefreshRequires;
                this.Nodes.Add(folderNode);
                fileBrowser.NodeSelected(folderNode);
                #endregion
            }
        }
        #endregion
    }
}
