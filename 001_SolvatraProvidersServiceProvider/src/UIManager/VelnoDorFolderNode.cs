/*
 * Makes a navigation-tree node for one SolvaTraFolder. It lists the folder's files and shows a
 * context menu for creating or deleting subfolders. Before building the menu, it calls
 * OpenUserIfAdmin with false for the current user. If that returns false, the folder actions are
 * disabled and a "view members" item is added. Creating a folder updates three things in order:
 * the service, the in-memory SolvaTraFolder, and the tree. Deleting updates the service first and
 * removes the node only after that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.FileBrowser.Base;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    public sealed class VelnoDorFolderNode : SolvaTraNode
    {
        /// <summary>
        /// A new menu is built on every ShowContextMenu call, so changes in admin status show up
        /// the next time the menu opens.
        /// </summary>
        private ContextMenu contextMenu;
        private bool canDrag;
        private bool canDrop;

        public VelnoDorFolderNode(SolvaTraFolder folder, ISolvaTraServiceProvider serviceProvider, TreeView parentTreeView) : base(parentTreeView)
        {
            ArgChecker.AssertArgNotNull(folder, "folder");
            ArgChecker.AssertArgNotNull(serviceProvider, "serviceProvider");
            ArgChecker.AssertArgNotNull(parentTreeView, "parentTreeView");
            Folder = folder;
            ServiceProvider = serviceProvider;
            NodeImage = serviceProvider.IconsManager.GetImage(folder);
            // Drag and drop are both set from the provider's CanMoveFolders capability, so they
            // are either both on or both off.
            CanDrop = CanDrag = ServiceProvider.Capabilities.CanMoveFolders;
            Text = folder.Name;
            Name = folder.Name;
        }

        public override bool CanDrag
        {
            get { return canDrag; }
            set { canDrag = value; }
        }

        public override bool CanDrop
        {
            get { return canDrop; }
            set { canDrop = value; }
        }

        public override void ExpandNode()
        {
        }

        public override bool IsFileContainer
        {
            get { return true; }
        }

        /// <summary>
        /// The folder's cached Files list is returned when it has any entries. Otherwise the files
        /// are fetched, and a folder whose UniqueId is null is requested as GetFilesList(null). For
        /// example, a folder with 3 cached files returns them without any service call, and an
        /// empty one always goes to the service. If the provider or the folder is null, the method
        /// returns null.
        /// </summary>
        public override List<SolvaTraFileMetadata> LoadFiles()
        {
            if (ServiceProvider != null && Folder != null)
            {
                if (Folder.Files.Count > 0)
                {
                    return Folder.Files;
                }
                return Folder.UniqueId == null ? ServiceProvider.GetFilesList(null) : ServiceProvider.GetFilesList(Folder);
            }
            return null;
        }

        public override void ShowContextMenu(Control control, Point location)
        {
            CreateContextMenu();
            contextMenu.Show(control, location);
        }

        /// <summary>
        /// The second item is labelled with Resources.DeleteFolder and calls
        /// OnDeleteFolderMenuClick, even though the local variable is named renameFolderItem.
        /// </summary>
        private void CreateContextMenu()
        {
            contextMenu = new ContextMenu();
            var createNewFolderItem = new MenuItem(Resources.CreateNewFolder);
            var renameFolderItem = new MenuItem(Resources.DeleteFolder);
            createNewFolderItem.Click += OnCreateNewFolderMenuClick;
            renameFolderItem.Click += OnDeleteFolderMenuClick;
            contextMenu.MenuItems.Add(createNewFolderItem);
            contextMenu.MenuItems.Add(renameFolderItem);

            // The cast throws InvalidCastException when this node was built with any other
            // ISolvaTraServiceProvider.
            var solvaTraServiceProvider = (VelnoDorServiceProvider)ServiceProvider;

            // Calling OpenUserIfAdmin with false is used only as a yes/no test here. Passing true,
            // as the added item's click handler does, is the call that opens the user.
            if (!VelnoDorAdminHelper.OpenUserIfAdmin(solvaTraServiceProvider.CurrentUserId, false))
            {
                createNewFolderItem.Enabled = renameFolderItem.Enabled = false;
                var menuItem = new MenuItem(Resources.ViewMemebersMsg);
                menuItem.Click += (sender, args) => VelnoDorAdminHelper.OpenUserIfAdmin(solvaTraServiceProvider.CurrentUserId, true);
                contextMenu.MenuItems.Add(menuItem);
            }
        }

        /// <summary>
        /// The steps are: ask for a name, check for a null folder and a duplicate name, then create
        /// the folder behind a wait form. After that it adds the result to the model and to the
        /// tree, and selects the new node.
        /// </summary>
        private void OnCreateNewFolderMenuClick(object o, EventArgs @as)
        {
            InputForm form = new InputForm(Resources.CreateFolderWfTitle, Resources.CreateFolderWfMsg);
            string newFolderName;
            DialogResult dialogResult = form.ShowDialog(out newFolderName);
            if (dialogResult != DialogResult.OK)
            {
                return;
            }
	        if (Folder == null)
	        {
				MessageBoxHandler.ShowError("Could not create the folder at this location.");
	            return;
	        }
            var parentFolder = Folder;
	        // The comparison ignores case and looks only at direct children. So "Docs" blocks
	        // "docs" in this folder, but not in a subfolder.
	        if (parentFolder.Folders.Any(subFolder => subFolder.Name.Equals(newFolderName, StringComparison.OrdinalIgnoreCase))) {
				MessageBoxHandler.ShowError("A folder with the specified name already exists.");
				return;
			}
            SolvaTraFolder createdFolder = null;
            // RunWithWaitForm returns the exception instead of throwing it. createdFolder is
            // assigned inside the lambda and is read after the call returns.
            Exception exc = WaitFormHandler.RunWithWaitForm(string.Format(Resources.CreateFolderOperationMsg, newFolderName), () => createdFolder = ServiceProvider.CreateFolder(newFolderName, parentFolder));
            if (exc != null)
            {
                LoggerManager.Logger.Error("Failed to create folder", exc);
                MessageBoxHandler.ShowError(string.Format(Resources.ErrFailedToCreateNameFolder, exc.Message));
                return;
            }
            // A call that returns no folder and throws nothing is treated as a failure, with its
            // own log and message.
            if (null == createdFolder)
            {
                LoggerManager.Logger.Debug("Failed to create project folder - Null created folder.");
                MessageBoxHandler.ShowError(Resources.ErrFailedToCreateFolder);
                return;
            }
            if (Folder != null)
            {
                // The new folder is added to the model's Folders list, so the duplicate-name check
                // above sees it on later creates.
                Folder.Folders.Add(createdFolder);
            }
            var folderNode = new VelnoDorFolderNode(createdFolder, ServiceProvider, TreeView);
            Nodes.Add(folderNode);
            if (TreeView != null)
            {
                TreeView.SelectedNode = folderNode;
            }
        }

        /// <summary>
        /// The user must confirm with Yes. If the service delete fails, the error is shown and the
        /// node stays in the tree.
        /// </summary>
        private void OnDeleteFolderMenuClick(object o, EventArgs @as)
        {
            var folder = Folder;
	        var result = MessageBoxHandler.ShowQuestion(Resources.DeleteFolderWrnMsg, folder.Name);
	        if (result == DialogResult.Yes)
            {
	            Exception exc = WaitFormHandler.RunWithWaitForm(string.Format(Resources.DeleteFolderOperationMsg, folder.Name), () => ServiceProvider.DeleteFolder(folder));
                if (exc != null)
                {
                    LoggerManager.Logger.Error("Failed to delete a folder", exc);
                    MessageBoxHandler.ShowError(Resources.ErrSavingChanges, exc.Message);
                    return;
                }
                // The node is removed only after DeleteFolder has returned without an exception.
                Remove();
            }
        }

        public override void Selected()
        {
        }
    }
}
