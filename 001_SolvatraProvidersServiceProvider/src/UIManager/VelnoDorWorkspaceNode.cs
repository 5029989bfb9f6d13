/*
 * Represents one VelnoDor workspace as a node in the file browser tree. A workspace with no child
 * workspaces (IsSpace) acts as a file container: it creates a project folder on first access,
 * fetches its folder list on a background delegate and builds sorted folder nodes recursively on
 * the tree's thread. A workspace with children instead builds one child workspace node per child,
 * each with a placeholder LoadingNode. The _isLoaded and _isLoading flags stop repeated loads and
 * are reset when a load fails, so a later expand retries. The context menu offers folder creation,
 * enabled only for admins while the cached status is not offline.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SolvaTra.Resources;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    #region NameSpaces
    using System.Drawing;
    using Solvatra.Providers.ServiceProviders.VelnoDor.ServiceProvider;
    using SolvaTra.Common.Interfaces;
    using SolvaTra.Common.Objects;
    using SolvaTra.Common.Utilities;
    using SolvaTra.Common.Log;
    using SolvaTra.Common.Exceptions;
    using SolvaTra.Common.Offline;
    using SolvaTra.FileBrowser.Instances.Nodes;
    using SolvaTra.FileBrowser.Base;
    #endregion

    public sealed class VelnoDorWorkspaceNode : SolvaTraNode
    {
        #region Private Members
        /// <summary>
        /// The workspace shown by this node; whether its Children list is empty decides if the node
        /// is a space or a container of workspaces.
        /// </summary>
        private readonly SolvaTraWorkspace _workspace;
        /// <summary>
        /// Built on the first ShowContextMenu call and reused afterwards; EnableMenuItem expects it
        /// to exist already.
        /// </summary>
        private ContextMenu _contextMenu;
        /// <summary>
        /// _isLoading is true while the background folder fetch is outstanding, _isLoaded once
        /// children are built, and _canCreateFolder holds the admin check made when the menu was
        /// built.
        /// </summary>
        private bool _isLoaded, _canCreateFolder, _isLoading;
        private MenuItem _createFolderMenuItem;

        #endregion

        #region Public members
        /// <summary>
        /// Workspace nodes can be neither dragged nor dropped on; the setters discard any assigned
        /// value.
        /// </summary>
        public override bool CanDrag
        {
            get { return false; }
            set { }
        }

        public override bool CanDrop
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Only spaces hold files; workspaces with child workspaces only group other nodes.
        /// </summary>
        public override bool IsFileContainer
        {
            get { return IsSpace; }
        }

        public override SolvaTraFolder Folder
        {
            get
            {
                // For a space, a project folder is synthesized once, with an id formatted from the
                // workspace's unique id; later calls return the same instance. For non-spaces the
                // base value is returned as is, which may be null.
                if (base.Folder == null && IsSpace)
                {
                    string folderId = string.Format(GalriToString.Velnodor_FOLDER_PROJECTFOLDER_ID, _workspace.UniqueId);
                    var newFolder = new SolvaTraFolder(ServiceProvider)
                    {
                        UniqueId = folderId,
                        WorkspaceId = _workspace.UniqueId,
                        Name = GalriToString.Velnodor_FOLDER_PROJECTFOLDER_NAME
                    };
                    base.Folder = newFolder;
                }
                return base.Folder;
            }

            protected set
            {
                base.Folder = value;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Arguments are checked before use. The node starts unloaded, and the caller must add a
        /// single LoadingNode child for ExpandNode to load anything.
        /// </summary>
        public VelnoDorWorkspaceNode(SolvaTraWorkspace workspace, ISolvaTraServiceProvider serviceProvider, TreeView parentTreeView)
            : base(parentTreeView)
        {
            ArgChecker.AssertArgNotNull(workspace, nameof(workspace));

            ArgChecker.AssertArgNotNull(serviceProvider, nameof(serviceProvider));

            ArgChecker.AssertArgNotNull(parentTreeView, nameof(parentTreeView));

            _workspace = workspace;
            ServiceProvider = serviceProvider;
            _isLoaded = false;
            Text = _workspace.Name;
            NodeImage = serviceProvider.IconsManager.GetImage(workspace);
        }

        #endregion

        #region Public Methods
        public override ISolvaTraNodeObject AssociatedObject
        {
            get { return _workspace; }
        }

        /// <summary>
        /// Shows nothing for workspaces that contain other workspaces.
        /// </summary>
        public override void ShowContextMenu(Control control, Point location)
        {
            if (!IsSpace)
            {
                return;
            }

            if (_contextMenu == null)
            {
                _contextMenu = CreateContextMenu();
            }

            // The offline status is checked on every show, so it overrides the admin permission
            // stored when the menu was built.
            if (SolvaTraCachingManager.Instance.CurrentStatus == ServerStatuses.StatusOffline)
                _createFolderMenuItem.Enabled = false;
            else
                _createFolderMenuItem.Enabled = _canCreateFolder;
            
            _contextMenu.Show(TreeView, location);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// True when Children is null or empty, i.e. the workspace is a leaf that holds folders and
        /// files.
        /// </summary>
        public bool IsSpace
        {
            get { return _workspace.Children == null || _workspace.Children.Count == 0; }
        }

        public override void Selected()
        {
        }

        /// <summary>
        /// Compares item text exactly and toggles every item whose text matches.
        /// </summary>
        public void EnableMenuItem(string menuItemName, bool enable)
        {
            foreach (MenuItem item in _contextMenu.MenuItems)
            {
                if (item.Text == menuItemName)
                {
                    item.Enabled = enable;
                }
            }
        }

        /// <summary>
        /// Returns null when there is no service provider or the node is not a space; otherwise
        /// lists files of the project folder from the Folder getter.
        /// </summary>
        public override List<SolvaTraFileMetadata> LoadFiles()
        {
            if (ServiceProvider != null && IsSpace)
            {
                return ServiceProvider.GetFilesList(Folder);
            }
            return null;
        }

        /// <summary>
        /// Loads only once and only while the sole child is the LoadingNode placeholder; a second
        /// expand during a pending fetch is ignored through _isLoading.
        /// </summary>
        public override void ExpandNode()
        {
            if (!_isLoaded && !_isLoading && Nodes.Count == 1 && Nodes[0] is LoadingNode)
            {
                if (IsSpace)
                {
                    _isLoading = true;
                    // The folder fetch runs through the delegate's BeginInvoke so the tree's
                    // thread is not blocked.
                    Func<List<SolvaTraFolder>> asyncAction = () =>
                                                                 {
                                                                     return ServiceProvider.GetFoldersList(_workspace);
                                                                 };

                    // The callback runs off the UI thread; EndInvoke rethrows any exception from
                    // GetFoldersList, which the catch blocks below handle.
                    asyncAction.BeginInvoke(result =>
                        {
                            try
                            {
                                List<SolvaTraFolder> solvaTraFolders = asyncAction.EndInvoke(result);
                                // Tree changes are marshaled onto the TreeView's thread; if the
                                // view has been disposed by then, only a warning is logged and the
                                // flags stay set.
                                if (TreeView != null) CommonUtilities.InvokeAction(TreeView,
                                                                                   delegate
                                                                                   {
                                                                                       if (!TreeView.IsDisposed)
                                                                                       {
                                                                                           // The placeholder is removed first so the node ends
                                                                                           // up holding only real folders.
                                                                                           Nodes[0].Remove();
                                                                                           // Folders are ordered by Name using
                                                                                           // culture-sensitive string comparison.
                                                                                           solvaTraFolders.Sort((o, b) => o.Name.CompareTo(b.Name));
                                                                                           foreach (var solvaTraFolder in solvaTraFolders)
                                                                                           {
                                                                                               // Skips any returned folder whose id equals the
                                                                                               // synthesized project folder's id, so the project
                                                                                               // folder is not shown as a child of its own
                                                                                               // workspace.
                                                                                               if (solvaTraFolder.UniqueId != Folder.UniqueId)
                                                                                                   CreateFolderNode(solvaTraFolder, this);
                                                                                           }
                                                                                           _isLoaded = true;
                                                                                           _isLoading = false;
                                                                                       }
                                                                                       else
                                                                                           LoggerManager.Logger.Warn("TreeView is disposed. Can't update it.");
                                                                                   });

                            }
                            catch (SolvaTraOfflineException ex)
                            {
                                // Going offline collapses the node and clears both flags so the
                                // next expand retries; the global offline status then also
                                // disables Create folder the next time the menu is shown.
                                if (TreeView != null) CommonUtilities.InvokeAction(TreeView,
                                                                                   delegate
                                                                                       {
                                                                                           Collapse();
                                                                                           _isLoaded = false;
                                                                                           _isLoading = false;
                                                                                       });

                                LoggerManager.Logger.Info(GalriToString.Velnodor_provider_is_not_available_offline_, ex);
                                SolvaTraCachingManager.Instance.SetStatus(ServerStatuses.StatusOffline);

                            }
                            catch (Exception exception)
                            {
                                // Any other failure is handled the same way, except that the error
                                // is shown to the user instead of changing the status.
                                if (TreeView != null) CommonUtilities.InvokeAction(TreeView,
                                                                                   delegate
                                                                                       {
                                                                                           Collapse();
                                                                                           _isLoaded = false;
                                                                                           _isLoading = false;
                                                                                       });

                                MessageBoxHandler.ShowError(GalriToString.Velnodor_error_getting_list_of_folders___n_0_, Environment.NewLine, exception.Message);

                            }
                        }, null);
                    return;
                }

                //this is a workspace: simply recreate the folders tree
                try
                {
                    // For a workspace with children no server call is made; child nodes are built
                    // from the Children already held.
                    var workspaces = _workspace.Children;
                    if (TreeView != null) CommonUtilities.InvokeAction(TreeView, delegate
                                                                                     {
                                                                                         Nodes[0].Remove();
                                                                                         workspaces.Sort((w1,w2) => w1.Name.CompareTo(w2.Name));
                                                                                         foreach (SolvaTraWorkspace workspace in workspaces)
                                                                                         {
                                                                                             // Each child gets its own LoadingNode so its
                                                                                             // ExpandNode passes the single-placeholder check.
                                                                                             var workspaceNode = new VelnoDorWorkspaceNode(workspace, ServiceProvider, TreeView);
                                                                                             Nodes.Add(workspaceNode);
                                                                                             workspaceNode.Nodes.Add(new LoadingNode(TreeView, ServiceProvider));
                                                                                         }
                                                                                         // This branch never sets _isLoading, so only
                                                                                         // _isLoaded is tracked here and reset in the catch
                                                                                         // blocks.
                                                                                         _isLoaded = true;
                                                                                     });
                }
                catch (SolvaTraOfflineException ex)
                {
                    if (TreeView != null) CommonUtilities.InvokeAction(TreeView, delegate
                                                                                     {
                                                                                         Collapse();
                                                                                         _isLoaded = false;
                                                                                     });

                    LoggerManager.Logger.Info(GalriToString.Velnodor_provider_is_not_available_offline_, ex);
                    SolvaTraCachingManager.Instance.SetStatus(ServerStatuses.StatusOffline);
                
                }
                catch (Exception exception)
                {
                    if (TreeView != null) CommonUtilities.InvokeAction(TreeView, delegate
                                                                                     {
                                                                                         Collapse();
                                                                                         _isLoaded = false;
                                                                                     });

                    MessageBoxHandler.ShowError(GalriToString.Velnodor_error_getting_list_of_workspaces___n_0_, exception.Message);
                }
            }
        }

        /// <summary>
        /// Builds the subtree depth first: adds a node for the folder, then recurses into its
        /// Folders sorted by Name. A null folder adds nothing.
        /// </summary>
        private void CreateFolderNode(SolvaTraFolder o, TreeNode parent)
        {
            if (null == o)
            {
                return;
            }
            var folderNode = new VelnoDorFolderNode(o, ServiceProvider, TreeView);
            parent.Nodes.Add(folderNode);
            o.Folders.Sort((o1,o2) => o1.Name.CompareTo(o2.Name));
            foreach (var solvaTraFolder in o.Folders)
            {
                CreateFolderNode(solvaTraFolder, folderNode);
            }
        }

        /// <summary>
        /// Requires ServiceProvider to be a VelnoDorServiceProvider, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            var contextMenu = new ContextMenu();
            _createFolderMenuItem = new MenuItem("Create folder");
            _createFolderMenuItem.Click += CreateFolderMenuItemClick;
            contextMenu.MenuItems.Add(_createFolderMenuItem);

            var solvaTraServiceProvider = (VelnoDorServiceProvider)ServiceProvider;

            // The admin check is made once per menu, with false as its second argument here and
            // true from the refresh item.
            if (!CachingManager.Instance.UserIsAdmin(solvaTraServiceProvider.CurrentUserId, false))
            {
                _canCreateFolder = false;
                _createFolderMenuItem.Enabled = false;
                // Non-admins get a second item that repeats the admin check; Create folder stays
                // disabled until the menu is rebuilt, since _canCreateFolder is set only here.
                var menuItem = new MenuItem("Refresh my admin role");
                menuItem.Click += delegate { CachingManager.Instance.UserIsAdmin(solvaTraServiceProvider.CurrentUserId, true); };
                contextMenu.MenuItems.Add(menuItem);
            }
            else
            {
                _canCreateFolder = true;
            }
            return contextMenu;
        }

        public override bool IsFoldersTreeContainer
        {
            get { return true; }
        }

        /// <summary>
        /// RunWithWaitForm hands back the exception instead of throwing it, so success and failure
        /// are separated by the null check below.
        /// </summary>
        private void CreateNewFolder(string newFolderName)
        {
            SolvaTraFolder createFolder = null;
            var exception = WaitFormHandler.RunWithWaitForm(String.Format(GalriToString.VelnoDor_creating_folder_0_, newFolderName),
                                   delegate
                                       {
                                           createFolder = ServiceProvider.CreateFolder(newFolderName, _workspace);
                                       });

            if (exception != null)
            {
                LoggerManager.Logger.Error("Error creating folder: {0}", exception);
                MessageBoxHandler.ShowError("Error creating new project folder:{0}'{1}'", Environment.NewLine, exception.Message);
            }
            else
            {
                // Reading Folder here may synthesize the project folder before the new folder is
                // added to its Folders.
                if (Folder != null)
                {
                    Folder.Folders.Add(createFolder);
                }
                // The new node is added directly under the workspace node and selected, without
                // reloading the tree.
                VelnoDorFolderNode folderNode = new VelnoDorFolderNode(createFolder, ServiceProvider, TreeView);
                Nodes.Add(folderNode);
                if (TreeView != null)
                {
                    TreeView.SelectedNode = folderNode;
                }
            }
        }
        #endregion

        #region Event delegates
        /// <summary>
        /// Asks for a name and rejects it if any child node's Name matches after trimming, ignoring
        /// case. For example, " Docs " and "docs" clash. The untrimmed input is what gets passed
        /// on.
        /// </summary>
        private void CreateFolderMenuItemClick(object o, EventArgs args)
        {
            var inputForm = new InputForm("Create folder", "Please enter new folder name:");
            string newFolderName = null;
            DialogResult dialogResult = inputForm.ShowDialog(out newFolderName);
            if (dialogResult == DialogResult.OK)
            {
                foreach (TreeNode child in Nodes)
                {
                    if (child.Name.Trim().Equals(newFolderName.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBoxHandler.ShowError(@"Such folder already exists!");
                        return;
                    }
                }

                CreateNewFolder(newFolderName);
            }
        }
        #endregion
    }
}
