/*
 * Represents one Google Sites workspace as a tree node that loads its folders on first expansion
 * and can create new folders. The constructor registers the site icon, sets the text to the site
 * name and builds a context menu with one disabled add-folder item. ExpandNode enables that item,
 * then fetches folders on a background delegate and swaps the LoadingNode placeholder for folder
 * nodes through InvokeAction. siteFoldersRetrieved stops a reload once the folders are in place.
 * LockNavigation, shared with the browser, is held during the fetch and hides this node's context
 * menu meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Google.GData.Client;

using SolvaTra.Common.Config;
using SolvaTra.Common.Constants;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

using SolvaTra.ServiceProviders.Common;

using SolvaTra.FileBrowser.Base;
using SolvaTra.FileBrowser.Instances.Nodes;

using IconsManager;

using Solvatra.Providers.ServiceProviders.Google.Common.GoogleNode;

namespace Solvatra.Providers.ServiceProviders.Google.GoogleSites.UIManager
{
    public class GoogleSiteNode : SolvaTraNode
    {
        private readonly SolvaTraWorkspace site;

        private ContextMenu contextMenu;
        private bool siteFoldersRetrieved;

        /// <summary>
        /// Shared by every instance; sorts sibling folders by name with culture-sensitive
        /// string.CompareTo and throws if a Name is null.
        /// </summary>
        private static Comparison<SolvaTraFolder> folderOrderComparer = (o, n) => o.Name.CompareTo(n.Name);

        #region Google Node Override
        /// <summary>
        /// The setter ignores its value, so the node always reports true; CanDrop works the same
        /// way.
        /// </summary>
        public override bool CanDrag { get { return true; } set { } }

        public override bool CanDrop { get { return true; } set { } }

        public override bool IsFileContainer { get { return false; } }
        #endregion

        #region Construction
        /// <summary>
        /// The icon key is the image's Tag, so GoogleSite must carry a non-null Tag, and the
        /// provider's IconsManager must be a SolvaTraGoogleIconsManager or the cast throws. A null
        /// site leaves Text unset.
        /// </summary>
        public GoogleSiteNode(SolvaTraWorkspace site, SolvatraAccount account, ISolvaTraFileBrowser parentFileBrowser)
        {
            SolvaTraGoogleIconsManager googleIconsManager = (SolvaTraGoogleIconsManager)account.ServiceProvider.IconsManager;
            Image image = googleIconsManager.GoogleSite;
            var key = image.Tag.ToString();
            parentFileBrowser.AddImageToNavigationTree(key, image);
            ImageKey = SelectedImageKey = image.Tag.ToString();
            this.site = site;
            this.Account = account;
            this.ParentFileBrowser = parentFileBrowser;
            this.siteFoldersRetrieved = false;

            if (site != null)
            {
                this.Text = site.Name;
            }

            InitializeContextMenu();
        }
        #endregion
        #region Interface Implementation
        public override void ShowContextMenu(Control control, Point location)
        {
            // While the browser holds the navigation lock, for instance during a folder fetch,
            // right-clicks show nothing.
            if (this.ParentFileBrowser.LockNavigation) return;

            this.contextMenu.Show(TreeView, location);
        }

        public override void Selected()
        {
            ParentFileBrowser.ClearFilesList();
        }

        public override void ExpandNode()
        {
            // Runs on every expansion, so the add-folder item becomes available once the node has
            // been expanded at least once.
            EnableMenuItem(Const.GoogleSitesAddFolder, true);

            // Fetches only when nothing has loaded yet and the sole child is the placeholder. On
            // success the placeholder is removed and the flag is set. On failure the node
            // collapses and the flag stays false; because the placeholder was never removed, the
            // next expansion retries.
            if (!siteFoldersRetrieved && Nodes.Count == 1 && Nodes[0] is LoadingNode)
            {
                ParentFileBrowser.LockNavigation = true;

                Func<List<SolvaTraFolder>> asyncAction = () => this.Account.ServiceProvider.GetFoldersList(this.site);

                asyncAction.BeginInvoke(result =>
                {
                    try
                    {
                        List<SolvaTraFolder> subFolders = asyncAction.EndInvoke(result);

                        Action mainAction = () => 
                        { 
                            // Nodes[0] is the LoadingNode checked before the fetch, removed before
                            // the folder nodes are added.
                            Nodes[0].Remove();
                            
                            foreach (var subFolder in subFolders)
                            {
                                this.CreateFolderNode(subFolder, this);
                            }

                            siteFoldersRetrieved = true;
                        };
                        this.ParentFileBrowser.InvokeAction(mainAction);
                    }
                    catch (Exception ex)
                    {
                        Action actionError = () =>
                        {
                            Collapse();
                            siteFoldersRetrieved = false;
                        };
                        this.ParentFileBrowser.InvokeAction(actionError);

                        MessageBoxHandler.ShowError(Strings.CannotDownloadFolder, ex.Message);
                    }
                    finally
                    {
                        this.ParentFileBrowser.LockNavigation = false;
                    }
                }, null);
            }
        }

        /// <summary>
        /// Matches on the menu item's caption, so every item whose text equals the name changes; a
        /// name with no match does nothing.
        /// </summary>
        public void EnableMenuItem(string menuItemName, bool enable)
        {
            foreach (MenuItem menuItem in this.contextMenu.MenuItems)
            {
                if (menuItem.Text == menuItemName)
                {
                    menuItem.Enabled = enable;
                }
            }
        }

        public override List<SolvaTraFileMetadata> LoadFiles() { return new List<SolvaTraFileMetadata>();  }
        #endregion

        #region Private Functions
        /// <summary>
        /// Adds a node for each child in folder.Folders under serviceNode, then recurses into that
        /// child. The folder passed in gets no node of its own, so from ExpandNode each fetched
        /// top-level folder's children land directly under the site. Each child list is sorted in
        /// place first.
        /// </summary>
        private void CreateFolderNode(SolvaTraFolder folder, TreeNode serviceNode)
        {
            if (folder == null) return;

            folder.Folders.Sort(folderOrderComparer);

            foreach (var subFolder in folder.Folders)
            {
                GoogleFolderNode node = new GoogleFolderNode(subFolder, this.Account, this.ParentFileBrowser);

                if (subFolder.Attributes[GoogleAttribute.TYPE].ToString().ToLower() != GoogleFolderAttribute.TYPE_CABINET)
                {
                    SolvaTraGoogleIconsManager googleIconsManager = (SolvaTraGoogleIconsManager)this.Account.ServiceProvider.IconsManager;
                    Image image = googleIconsManager.GoogleSiteCabinetFolder;

                    if (!this.TreeView.ImageList.Images.ContainsKey(image.Tag.ToString()))
                    {
                        this.TreeView.ImageList.Images.Add(image.Tag.ToString(), image);
                    }

                    node.ImageKey = node.SelectedImageKey = image.Tag.ToString();
                }
                serviceNode.Nodes.Add(node);
                CreateFolderNode(subFolder, node);
            }
        }
        private void InitializeContextMenu()
        {
            this.contextMenu = new ContextMenu();
            // Starts disabled; ExpandNode enables it, so folders can only be added after the site
            // node has been expanded.
            var newFolderMenuItem = new MenuItem(Const.GoogleSitesAddFolder) { Enabled = false };
            newFolderMenuItem.Click += new EventHandler(AddFolderToSite);

            this.contextMenu.MenuItems.Add(newFolderMenuItem);
        }
        #endregion

        public override bool IsFoldersTreeContainer { get { return true; } }

        /// <summary>
        /// Rejects a name that matches an existing child node's Name after trimming and ignoring
        /// case; " Docs" is refused when a child is named "docs". Creation runs under a wait form,
        /// and any exception it returns is logged and shown. On success the folder also joins
        /// Folder's list when Folder is set, and the new node is appended and selected.
        /// </summary>
        void AddFolderToSite(object sender, EventArgs args)
        {
            var folderName = string.Empty;
            var csFolderNameDialog = new InputForm(SolvatraText.GoogleSitesAddFolderPopupTitle, SolvatraText.GoogleSitesAddFolderPopupText);
            var dlgResult = csFolderNameDialog.ShowDialog(out folderName);

            if (dlgResult == DialogResult.OK)
            {
                foreach (TreeNode utilizedFolderName in this.Nodes)
                {
                    if (utilizedFolderName.Name.Trim().Equals(folderName.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBoxHandler.ShowError(Strings.CannotCreateFolderTheFolderExists);
                        return;
                    }
                }

                SolvaTraFolder createFolder = null;

                var exception = WaitFormHandler.RunWithWaitForm
                        (
                        string.Format(Const.CreateItemWHCaptionFormat, folderName),
                        () => { createFolder = this.Account.ServiceProvider.CreateFolder(folderName, this.site); }
                );

                if (exception != null)
                {
                    LoggerManager.Logger.Error(Const.UnableToCreateFolderException, exception);
                    MessageBoxHandler.ShowError(Strings.UnableToCreateFolder, Environment.NewLine, exception.Message);
                }
                else
                {
                    if (Folder != null)
                    {
                        Folder.Folders.Add(createFolder);
                    }

                    var folder = new GoogleFolderNode(createFolder, this.Account, ParentFileBrowser);

                    Nodes.Add(folder);
                    ParentFileBrowser.NodeSelected(folder);
                }
            }
        }
    }
}
