/*
 * Shows storage accounts as a navigation tree on the left and the files of the selected folder on
 * the right, and lets the user search, refresh and move files or folders by drag and drop. Init
 * stores the accounts and calls LoadNodes, which builds user, service and placeholder LoadingNode
 * nodes by browser mode and asks each account's nodes provider for its folder nodes
 * asynchronously; OnLoadFinish, reached through InvokeAction, swaps the placeholders for the
 * loaded nodes. Selecting a file container runs LoadFiles on a worker, and searches run per
 * account or per workspace the same way; each run stamps currentSearchGuid, and a callback whose
 * token no longer matches drops its result, so StopSearch or any newer run cancels older ones. The
 * static LoadingAccounts list is shared by every instance, and filter and search are re-enabled
 * only once it is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using SolvaTra.Common.Config;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.FileBrowser.Base;
using SolvaTra.FileBrowser.Instances.Nodes;
using Action = System.Action;
using FileSelected = SolvaTra.FileBrowser.Interfaces.FileSelected;
using FileDoubleClick = SolvaTra.FileBrowser.Interfaces.FileDoubleClick;
using FilesAdded = SolvaTra.FileBrowser.Interfaces.FilesAdded;
using Keys = System.Windows.Forms.Keys;
using TextBox = System.Windows.Forms.TextBox;
using SolvaTraFolder = SolvaTra.Common.Objects.SolvaTraFolder;
using static SolvaTra.FileBrowser.LanguageResources.SolvaTraFileBrowserResources;
using static SolvaTra.Common.Utilities.CommonUtilities;
using SolvatraAccount = SolvaTra.Common.Objects.SolvatraAccount;

namespace SolvaTra.FileBrowser.Controls
{
    /// <summary>
    /// Callers construct it, call Init once with the accounts, then use LoadBrowser, RefreshAll and
    /// the selection methods; most of the tree and list behaviour lives in the event handlers wired
    /// in InitializeComponent.
    /// </summary>
    public class SolvaTraFileBrowser : XtraUserControl, ISolvaTraFileBrowser
    {
        /// <summary>
        /// Shared by all browser instances: AddProvidersToFolderTree adds an account before its
        /// folder load starts and OnLoadFinish removes it afterwards. Navigation, filter and search
        /// are re-enabled only when the list is empty, so a load still pending in another instance
        /// keeps this one waiting. List.Remove drops one entry per call, so an account added twice
        /// stays listed until both loads finish.
        /// </summary>
        private static readonly List<SolvatraAccount> LoadingAccounts;

        /// <summary>
        /// StartSearch empties this before each search.
        /// </summary>
        private readonly List<KeyValuePair<SolvatraAccount, List<SolvaTraFileMetadata>>> Queue;

        /// <summary>
        /// The accounts this instance has put into LoadingAccounts and whose load has not finished
        /// yet; Dispose uses it to take exactly those entries back out of the shared list.
        /// </summary>
        private readonly List<SolvatraAccount> _pendingLoads = new List<SolvatraAccount>();

        /// <summary>
        /// The last node accepted as the selection. The tree handlers restore it while navigation
        /// is locked, and FinishLoadingFiles reads it to decide which folder and account the loaded
        /// files belong to.
        /// </summary>
        private System.Windows.Forms.TreeNode previouslySelected;
        /// <summary>
        /// Set by Init and read by LoadNodes, SearchNavigationTree and StartSearch, so Init must
        /// run before any of them.
        /// </summary>
        private Accounts _accounts;
        /// <summary>
        /// Passed unchanged to FilesList.SetItems for both folder loads and search results.
        /// </summary>
        private List<OfficeFileType> _fileTypesFilter;
        /// <summary>
        /// Token of the newest folder load or search. Async callbacks compare their AsyncState with
        /// it and discard their results on a mismatch; StopSearch sets it to null, which matches no
        /// token.
        /// </summary>
        private string currentSearchGuid;
        /// <summary>
        /// Number of search operations still outstanding; the spinner is hidden when it falls back
        /// to zero for the current token.
        /// </summary>
        private int _accountsToLoadFilesCount;
        /// <summary>
        /// Starts as true before InitializeComponent and is replaced by the configured value at the
        /// end of the constructor; Init passes it to SearchBarVisibility.
        /// </summary>
        private bool showFilterTextbox;
        private SolvatraAccount _currentAccount;
        #region events
        /// <summary>
        /// File Selected
        /// </summary>
        public event FileSelected OnFileSelected;
        /// <summary>
        /// File double click
        /// </summary>
        public event FileDoubleClick OnFileDoubleClick;
        /// <summary>
        /// Triggered everytime a tree node is selected
        /// </summary>
        public event FolderSelected OnNodeSelected;
        /// <summary>
        /// Occurs when the workspace or account is populated. The files are still pending.
        /// </summary>
        public event SetSaveControlStates SetContainerControlsEnableState;
        /// <summary>
        /// Occurs when a folder/workspace/file is selected. It enables the save box and the save button
        /// </summary>
        public event EnableSaveBox OnEnableSaveBox;
        /// <summary>
        /// Occurs onlu when a file is selected to be deleted
        /// </summary>
        public event Action<SolvaTraFileMetadata> OnFileDeleted;
        #endregion events

        #region public properties
        /// <summary>
        /// Reads and writes searchTextBox.Enabled directly; OnLoadFinish sets that box enabled
        /// again once all accounts have loaded.
        /// </summary>
        public bool SearchEnabled
        {
            get { return searchTextBox.Enabled; }
            set { searchTextBox.Enabled = value; }
        }

        /// <summary>
        /// Only stored here; Init sets it, and NodeSelected uses it to skip loading files.
        /// </summary>
        private bool foldersOnly;
        /// <summary>
        /// If true, only folders will be displayed within the treeview.
        /// </summary>
        public bool FoldersOnly
        {
            get { return foldersOnly; }
            set { foldersOnly = value; }
        }

        /// <summary>
        /// While true, clicks and selections snap back to previouslySelected and expanding is
        /// cancelled with a message. RefreshAll clears it, and OnLoadFinish clears it once
        /// LoadingAccounts is empty.
        /// </summary>
        private bool lockNavigation;

        /// <summary>
        /// Placeholder shown in gray in the filter box. CheckIfRestoreDefaultText compares against
        /// it by exact text, so a filter typed exactly as this phrase is also cleared on focus.
        /// </summary>
        private const string SearchTextBoxDefaultText = "Enter search query here...";

        /// <summary>
        /// If true, the tree navigation is locked.
        /// </summary>
        public bool LockNavigation
        {
            get { return lockNavigation; }
            set { lockNavigation = value; }
        }

        public TreeView NavigationTree
        {
            get { return NavigationTreeView; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Background callbacks reach the UI through this method; it does nothing once the control
        /// is disposed, so a load or search that ends after the browser closed leaves the control
        /// untouched.
        /// </summary>
        public void InvokeAction(Action uiAction)
        {
            if (!IsDisposed)
            {
                CommonUtilities.InvokeAction(this, uiAction);
            }
        }

        /// <summary>
        /// Add a new solvatra image to the image list.
        /// </summary>
        /// <param name="imageKey"></param>
        /// <param name="image"></param>
        public void AddImageToNavigationTree(string imageKey, Image image)
        {
            // Each key is added at most once, since the same provider icon may be requested for
            // several nodes.
            if (!NavigationTreeView.ImageList.Images.ContainsKey(imageKey))
            {
                NavigationTreeView.ImageList.Images.Add(imageKey, image);
            }
            if (showFilterTextbox && !NavigationListView.ImageList.Images.ContainsKey(imageKey))
            {
                NavigationTreeView.ImageList.Images.Add(imageKey, image);
            }
        }

        /// <summary>
        /// Deletes the selected folder from the tree.
        /// </summary>
        public void DeleteSelectedFolder()
        {
            // ClearFilesList also calls StopSearch, so a file load still running for the removed
            // folder is discarded when it returns.
            TreeNode selectedNode = NavigationTreeView.SelectedNode;
            NavigationTreeView.Nodes.Remove(selectedNode);
            ClearFilesList();
        }

        /// <summary>
        /// Gets the files from the listview.
        /// </summary>
        /// <returns></returns>
        public List<SolvaTraFileMetadata> GetFiles()
        {
            // Returns whatever FilesList currently holds, which is either the selected folder's
            // files or the latest search results.
            return FilesList.GetFiles();
        }
        #endregion

        public SolvatraAccount CurrentAccount
        {
            get { return _currentAccount; }
            set { _currentAccount = value; }
        }

        public new bool IsDisposed
        {
            get { return base.IsDisposed; }
        }

        /// <summary>
        /// Creates the shared LoadingAccounts list once for all instances.
        /// </summary>
        static SolvaTraFileBrowser()
        {
            LoadingAccounts = new List<SolvatraAccount>();
        }

        /// <summary>
        /// The order matters: InitializeComponent must create the controls before the placeholder
        /// is set and FilesList's event is hooked. showFilterTextbox is overwritten from
        /// configuration last, and only Init applies it.
        /// </summary>
        public SolvaTraFileBrowser()
        {
            showFilterTextbox = true;
            InitializeComponent();
            filterTextBox.Text = SearchTextBoxDefaultText;
            filterTextBox.ForeColor = System.Drawing.Color.Gray;
            Queue = new List<KeyValuePair<SolvatraAccount, List<SolvaTraFileMetadata>>>();
            // Re-raises FilesList's delete notification as this control's OnFileDeleted; with no
            // subscriber nothing happens.
            FilesList.OnFileDeleted += file =>
            {
                OnFileDeleted?.Invoke(file);
            };
            showFilterTextbox = ConfigManager.GlobalConfiguration.ShowFilterBoxInFileBrowser;
        }

        /// <summary>
        /// Initialize the browser
        /// </summary>
        /// <param name="accounts"></param>
        /// <param name="fileTypesFilter"></param>
        /// <param name="folderOnly"></param>
        public void Init(Accounts accounts, List<OfficeFileType> fileTypesFilter, bool folderOnly)
        {
            // In folders-only mode the search box, search button and file list are hidden and the
            // split container collapses to the tree panel only, and NodeSelected never starts a
            // file load.
            FoldersOnly = folderOnly;
            if (FoldersOnly)
            {
                //Hides the folder contents and changed the split controls to fit the base form
                btnSearch.Visible = searchTextBox.Visible = FilesList.Visible = false;
                SplitContainerControl.Panel2.Visible = false;
                SplitContainerControl.Panel2Collapsed = true; 
                SplitContainerControl.SplitterWidth = 1;
                SplitContainerControl.IsSplitterFixed = true; 
                SplitContainerControl.Dock = DockStyle.Fill;
            }
            _fileTypesFilter = fileTypesFilter;
            _accounts = accounts;
            // The filter bar layout is applied before LoadNodes builds the tree.
            SearchBarVisibility(showFilterTextbox);
            // LoadNodes starts the asynchronous folder loads; the tree fills in as OnLoadFinish
            // runs for each account.
            LoadNodes();
        }

        /// <summary>
        /// Loads the browser.
        /// </summary>
        public void LoadBrowser()
        {
            // Resets the view each time it is shown. A full reload happens only when the whole
            // tree is still a single root LoadingNode, the single-user layout whose load result
            // was never placed, because OnLoadFinish returned early while the control was hidden
            // or got a null root.
            searchTextBox.Text = string.Empty;
            NavigationTreeView.CollapseAll();
            ClearFilesList();
            if (NavigationTreeView.Nodes.Count == 1 && NavigationTreeView.Nodes[0] is LoadingNode)
                RefreshAll();
        }

        /// <summary>
        /// Shows a message saying the browser is loading.
        /// </summary>
        public void ShowLoadingMessage()
        {
            MessageBoxHandler.ShowInfo(SolvaTraBrowserIsLoading);
        }

        /// <summary>
        /// Clears the file list.
        /// </summary>
        public void ClearFilesList()
        {
            FilesList.Clear();
            StopSearch();
        }

        /// <summary>
        /// Refreshes all nodes in the browser.
        /// </summary>
        public void RefreshAll()
        {
            // Navigation is unlocked, but filter and search stay disabled until OnLoadFinish finds
            // LoadingAccounts empty. The tree is cleared and rebuilt from scratch, and
            // ClearFilesList also cancels any pending file load or search.
            LockNavigation = false;
            filterTextBox.Text = NewFolderOption;
            filterTextBox.Enabled = false;
            SearchEnabled = false;
            NavigationTreeView.Nodes.Clear();
            ClearFilesList();
            LoadNodes();
        }

        /// <summary>
        /// Gets the currently selected folder's id.
        /// </summary>
        /// <returns></returns>
        public string GetCurrentFolderId()
        {
            // Returns an empty string when nothing is selected or the selection is not a
            // SolvaTraNode.
            SolvaTraNode currentNode = NavigationTreeView.SelectedNode as SolvaTraNode;
            return currentNode != null ? currentNode.Folder.UniqueId : string.Empty;
        }

        /// <summary>
        /// Closes the browser and cancels any background activity.
        /// </summary>
        public void Close()
        {
            // Clearing currentSearchGuid makes every pending load or search callback discard its
            // result; the selection is then cleared.
            StopSearch();
            NavigationTreeView.SelectedNode = null;
        }

        /// <summary>
        /// Adds the file to selected node's cache so that the next time it is loaded it won't fetch the data again.
        /// </summary>
        /// <param name="fileMetadata"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddFileToCurrentSelectedNodeCache(SolvaTraFileMetadata fileMetadata)
        {
            // The selected node must be a SolvaTraNode or nothing; the direct cast does not accept
            // other node types.
            ArgChecker.AssertArgNotNull(fileMetadata, nameof(fileMetadata));
            SolvaTraNode currentNode = (SolvaTraNode)NavigationTreeView.SelectedNode;
            if (currentNode == null || currentNode.Folder == null) 
                return;

            // An empty or missing cache is treated as not loaded yet, so it is first seeded from
            // the files on screen; otherwise the cache would hold only the new file and later
            // reads would show just that file.
            if (currentNode.Folder.Files == null || !currentNode.Folder.Files.Any())
            {
                if (currentNode.Folder.Files == null)
                    currentNode.Folder.Files = new List<SolvaTraFileMetadata>();

                currentNode.Folder.Files.AddRange(GetFiles());
            }
            // Files are matched by Name only: if the cache already holds an entry with that name,
            // the new metadata is not added, even when its other fields differ.
            if (!currentNode.Folder.Files.Any(file => file.Name == fileMetadata.Name))
                currentNode.Folder.Files.Add(fileMetadata);
        }

        /// <summary>
        /// Sets the selected node in the tree.
        /// If this node is FileContainer it will load its files in the Files List
        /// </summary>
        /// <param name="node"></param>
        public void NodeSelected(TreeNode node)
        {
            // The tree selection is set before the lock check, so the node is selected even when
            // no loading follows.
            NavigationTreeView.SelectedNode = node;
            // The spinner is stopped before any early return, so switching away from a folder that
            // is still loading does not leave it spinning.
            FilesList.StopWaitAnimation();
            if (LockNavigation || node == null)
                return;
            previouslySelected = node;
            // ClearFilesList also nulls currentSearchGuid, which makes any file load or search
            // still running for the previous node drop its results.
            ClearFilesList();
            if (!(node is SolvaTraNode))
                return;
            SolvaTraNode selectedNode = (SolvaTraNode)previouslySelected;
            selectedNode.Selected();
            // CurrentAccount is updated before the null check, so selecting a node without an
            // account leaves CurrentAccount null.
            CurrentAccount = selectedNode.Account;
            if (CurrentAccount == null)
                return;
            // Hosts enable or disable their save controls from CanUploadFiles before the files
            // arrive.
            SetContainerControlsEnableState?.Invoke(selectedNode.CanUploadFiles);
            OnNodeSelected?.Invoke(selectedNode);
            // Nodes that are not file containers, such as account or workspace nodes, stop after
            // the events and never load files.
            if (!selectedNode.IsFileContainer)
                return;
            if (FoldersOnly)
                return;
            FilesList.Clear();
            FilesList.StartWaitAnimation();
            // The fresh token is passed as the async state below, so FinishLoadingFiles can tell
            // whether this load is still the current one.
            currentSearchGuid = GenerateSearchGuid();
            Func<List<SolvaTraFileMetadata>> action = new Func<List<SolvaTraFileMetadata>>(selectedNode.LoadFiles);
            // LoadFiles runs on a pool thread through the delegate's BeginInvoke;
            // FinishLoadingFiles runs as the completion callback on that worker and must not touch
            // controls directly.
            action.BeginInvoke(result => FinishLoadingFiles(action, result), currentSearchGuid);
        }

        private void FinishLoadingFiles(Func<List<SolvaTraFileMetadata>> action, IAsyncResult result)
        {
            // Example: the user selects folder A (token g1) and then folder B (token g2). When A's
            // load completes, its state g1 no longer equals g2, so A's files never overwrite B's
            // list. This early return also skips EndInvoke and the spinner reset below;
            // NodeSelected already stopped the spinner.
            if(result.AsyncState == null || result.AsyncState.ToString() != currentSearchGuid)
            {
                LoggerManager.Logger.Warn("Process has been cancelled.");
                return;
                
            }
            try
            {
                // EndInvoke returns LoadFiles' list or rethrows the exception LoadFiles raised,
                // which the catch below logs and shows.
                List<SolvaTraFileMetadata> fileMetadatas = action.EndInvoke(result);
                // A null result or a selection that is no longer a SolvaTraNode ends here; the
                // finally still stops the spinner.
                if (fileMetadatas == null || previouslySelected == null || !(previouslySelected is SolvaTraNode))
                    return;
                CommonUtilities.InvokeAction(FilesList, delegate
                {
                    // previouslySelected is read when the UI callback runs, so the columns and
                    // items come from the folder and account selected at that moment.
                    var sender = (SolvaTraNode)previouslySelected;
                    // Extra columns come from the provider's UI manager for this folder, set
                    // before the items so they have columns to fill.
                    FilesList.SetColumns(sender.Account.ServiceProvider.UIManager.GetFileListExtraColumns(sender.Folder));
                    FilesList.SetItems(fileMetadatas, sender.Folder, sender.Account, _fileTypesFilter, true);
                });
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("An error occured while loading files from a node.", ex);
                MessageBoxHandler.ShowError(TheFollowingErrorHasOccuredWhileLoading, new object[2] { Environment.NewLine, ex.Message });
            }
            finally
            {
                // Runs after success, failure or an empty result, so the spinner always stops once
                // the current load ends.
                CommonUtilities.InvokeAction(FilesList, new Action(FilesList.StopWaitAnimation));
            }
        }

        /// <summary>
        /// Processes the cmd key.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <param name="keyData">The key data.</param>
        /// <returns></returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Return is taken over only for message code 256 and only while one of the two text
            // boxes has focus; the search box starts a file search and the filter box searches the
            // tree. Returning true stops the key from reaching the base handling, and every other
            // key or focus goes there.
            Keys keys = keyData;
            if (keys == Keys.Return && msg.Msg == 256)
            {
                if (searchTextBox.Focused)
                {
                    StartSearch();
                    return true;
                }
                else if(filterTextBox.Focused)
                {
                    SearchNavigationTree(filterTextBox.Text);
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg,  keyData);
        }

        /// <summary>
        /// Compares the nodes owner account.
        /// </summary>
        /// <param name="sourceNode">The first node.</param>
        /// <param name="destinationNode">The second node.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        private static bool CompareNodesOwnerAccount(TreeNode sourceNode, TreeNode destinationNode)
        {
            // Both nodes must be non-null, checked before anything else.
            ArgChecker.AssertArgNotNull(sourceNode, nameof(sourceNode));
            ArgChecker.AssertArgNotNull(destinationNode, nameof(destinationNode));

            // Returns false only for a non-SolvaTraNode source with a SolvaTraNode destination.
            // Any other non-SolvaTraNode makes the casts below throw InvalidCastException, so
            // callers check both nodes first, as folderTreeView_DragDrop does.
            if (!(sourceNode is SolvaTraNode) && destinationNode is SolvaTraNode)
                return false;

            SolvatraAccount firstNodeAccount = ((SolvaTraNode)sourceNode).Account;
            SolvatraAccount secondNodeAccount = ((SolvaTraNode)destinationNode).Account;

            // Accounts are compared by reference, so two distinct account objects holding the same
            // data count as different owners and the drop is refused.
            return (object)firstNodeAccount == (object)secondNodeAccount;
        }

        /// <summary>
        /// Finds the user root node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        private static TreeNode FindUserRootNode(TreeNode node)
        {
            // Climbs from a folder node toward the root until it reaches the node that holds the
            // account's folders tree.
            ArgChecker.AssertArgNotNull(node, nameof(node));

            TreeNode result = node;
            // Stops at the first folders container. It also stops at the first node that is not an
            // ISolvaTraNode, and returns null if it walks past the root.
            while ((result != null) && (result is ISolvaTraNode) && !((ISolvaTraNode)result).IsFoldersTreeContainer)
            {
                result = result.Parent;
            }

            return result;
        }

        /// <summary>
        /// Fire up the new file created event.
        /// </summary>
        /// <param name="fileCreated"></param>
        /// <param name="account"></param>
        private void NewFileCreated(SolvaTraFileMetadata fileCreated, SolvatraAccount account)
        {
            // Wired to FilesList.OnFileDoubleClick in InitializeComponent, so every double-click
            // in the list reaches hosts as OnFileDoubleClick with the file and its account.
            OnFileDoubleClick?.Invoke(fileCreated, account);
        }

        /// <summary>
        /// Fires up the OnFileSelected event.
        /// </summary>
        /// <param name="fileMetadata"></param>
        /// <param name="account"></param>
        private void FileSelectedInList(SolvaTraFileMetadata fileMetadata, SolvatraAccount account)
        {
            // A null file, such as when the list selection is cleared, raises nothing.
            if (fileMetadata != null)
                OnFileSelected?.Invoke(fileMetadata, account);
        }

        /// <summary>
        /// After the files are added to the list (i.e. after files are sent) this function is called.
        /// </summary>
        /// <param name="account"></param>
        private void FilesListFilesAdded(SolvatraAccount account)
        {
            // Wired to FilesList.OnFilesAdded; later moves and uploads then use the account that
            // just received the files.
            CurrentAccount = account;
        }
        #region load nodes
        /// <summary>
        /// Loads all nodes (accounts)
        /// </summary>
        private void LoadNodes()
        {
            // A new ImageList replaces the old one on every load and is shared by both trees, so
            // provider icons are added again by CreateServiceNode during each rebuild.
            var list = new ImageList();
            NavigationTreeView.ImageList = list;
            NavigationListView.ImageList = list;
            List<SolvatraAccount> allAccounts = _accounts.GetAllAccounts();
            // Accounts are grouped by AccountName to tell whether every account belongs to one
            // user.
            var accountsPerNameGroup = allAccounts.GroupBy(aa => aa.AccountName);
            GlobalConfigurationManager.FileBrowserModeType browserMode = ConfigManager.GlobalConfiguration.FileBrowserMode;
            bool isSingleUserMode = browserMode == GlobalConfigurationManager.FileBrowserModeType.SingleUser;
            // Single-user mode counts as only-services too, so a single-user setup with more than
            // one account falls through to the later branches.
            bool isOnlyServicesMode = isSingleUserMode || browserMode == GlobalConfigurationManager.FileBrowserModeType.OnlyServices;
            // With exactly one account in single-user mode the tree has no account row: a root
            // LoadingNode is shown and the load passes a null parent, so OnLoadFinish replaces the
            // whole tree with that account's folders.
            if (isSingleUserMode && allAccounts.Count == 1)
            {
                NavigationTreeView.ShowLines = false;
                NavigationTreeView.Nodes.Add(new LoadingNode(NavigationTreeView, allAccounts[0].ServiceProvider));
                AddProvidersToFolderTree(allAccounts[0], null);
            }
            else if (isOnlyServicesMode && accountsPerNameGroup.Count() == 1)
            {
                foreach (SolvatraAccount account in accountsPerNameGroup.First())
                {
                    ServiceNode serviceNode = CreateServiceNode(account);
                    AddProvidersToFolderTree(account, serviceNode);
                    NavigationTreeView.Nodes.Add(serviceNode);
                }
            }
            else if (isOnlyServicesMode || browserMode == GlobalConfigurationManager.FileBrowserModeType.BestFit)
            {
                foreach (SolvatraAccount account in allAccounts)
                {
                    // Find searches only the root nodes, non-recursively, comparing each node's
                    // Name with the account name, so a user node built for an earlier account of
                    // the same name is reused.
                    TreeNode[] serviceNodes = NavigationTreeView.Nodes.Find(account.AccountName, false);
                    UserNode parent = null;
                    if (serviceNodes.Any())
                        parent = (UserNode)serviceNodes.First();
                    if (parent == null)
                    {
                        parent = new UserNode(account.AccountName, NavigationTreeView, account.ServiceProvider);
                        NavigationTreeView.Nodes.Add(parent);
                    }
                    ServiceNode accountNode = CreateServiceNode(account);
                    AddProvidersToFolderTree(account, accountNode);
                    parent.Nodes.Add(accountNode);
                }
            }
        }

        private ServiceNode CreateServiceNode(SolvatraAccount account)
        {
            // Tag holds the account; ReloadServiceProviders reads the account back from the Tag of
            // the node FindUserRootNode returns.
            var accountNode = new ServiceNode(account.ServiceProvider.DisplayName, account) { Tag = account };
            ISolvaTraIconsManager iconsManager = account.ServiceProvider.IconsManager;
            // The icons manager adds the provider's icon to the tree's current ImageList and
            // returns the key to use for both image states.
            string imageKey = iconsManager.AddImageToImageList(account.ServiceProvider, NavigationTreeView.ImageList);
            accountNode.ImageKey = accountNode.SelectedImageKey = imageKey;
            // The placeholder child gives the node an expand glyph and shows loading until
            // OnLoadFinish clears this node's children and adds the loaded folders.
            accountNode.Nodes.Add(new LoadingNode(NavigationTreeView, account.ServiceProvider));
            ISolvaTraNodesProvider nodesProvider = account.ServiceProvider.UIManager.GetNodesProvider();
            // The provider finishes setting up the node with the account and this browser before
            // the node is added to the tree.
            nodesProvider.InitializeServiceNode(accountNode, account, this);
            return accountNode;
        }

        /// <summary>
        /// Handles the MouseClick event of the folderTreeView control.
        /// </summary>
        private void folderTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // While locked, a click only puts the selection back on previouslySelected.
            if (LockNavigation)
            {
                if (previouslySelected != null)
                    NavigationTreeView.SelectedNode = previouslySelected;
                return;
            }
            // Right-clicking a SolvaTraNode shows that node's own context menu at the click point;
            // the MouseDown handler has already made it the selected node.
            if (e.Button == MouseButtons.Right && e.Node is SolvaTraNode)
            {
                (e.Node as SolvaTraNode).ShowContextMenu(this, e.Location);
            }
        }

        /// <summary>
        /// Handles the AfterSelect event of the folderTreeView control.
        /// </summary>
        private void folderTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // While locked, any new selection is put back to previouslySelected and nothing is
            // loaded.
            if (LockNavigation)
            {
                if (previouslySelected != null)
                    NavigationTreeView.SelectedNode = previouslySelected;
                return;
            }
            // The node is recorded before NodeSelected runs, so the lock restore and
            // FinishLoadingFiles see it.
            previouslySelected = e.Node;
            NodeSelected(e.Node);
        }

        /// <summary>
        /// Handles the BeforeExpand event of the folderTreeView control.
        /// </summary>
        private void folderTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Expanding is refused with a loading message while locked, so nodes that are still
            // being filled cannot be opened.
            if (LockNavigation)
            {
                ShowLoadingMessage();
                e.Cancel = true;
                return;
            }
            previouslySelected = NavigationTreeView.SelectedNode;
            // The node being expanded is recorded as previouslySelected, so a lock restore returns
            // to it.
            previouslySelected = e.Node;
        }

        /// <summary>
        /// Handles the BeforeCollapse event of the folderTreeView control.
        /// </summary>
        private void folderTreeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            // Collapsing shows the loading message while locked, but the event is not cancelled,
            // so the node still collapses.
            if (LockNavigation)
            {
                ShowLoadingMessage();
            }
        }

        /// <summary>
        /// Handles the AfterExpand event of the folderTreeView control.
        /// </summary>
        private void folderTreeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Each SolvaTraNode fills or refreshes its own children when opened.
            if (e.Node is SolvaTraNode)
            {
                (e.Node as SolvaTraNode).ExpandNode();
            }
        }

        /// <summary>
        /// When the selected node has files to upload, we stablish set the callback to enable the save button.
        /// </summary>
        private void folderTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            // Any mouse button selects the node under the pointer before click events run, so a
            // right-click menu acts on that node; empty space gives null and clears the selection.
            // A changed selection raises AfterSelect, which may start a file load. The host is
            // told to enable its save box only for a SolvaTraNode that can receive uploads.
            NavigationTreeView.SelectedNode = NavigationTreeView.GetNodeAt(e.X, e.Y);
            if((NavigationTreeView.SelectedNode != null) && (NavigationTreeView.SelectedNode is SolvaTraNode) 
                && (NavigationTreeView.SelectedNode as SolvaTraNode).CanUploadFiles && OnEnableSaveBox != null)
                OnEnableSaveBox();
        }
        #endregion
        #region search box
        /// <summary>
        /// Sets the visibility of the search bar and the size of the control based on whether the search bar is visible or not.
        /// </summary>
        /// <param name="isVisible"></param>
        private void SearchBarVisibility(bool isVisible)
        {
            // With the filter bar hidden, the tree moves to the top of its panel and takes the
            // files list's height, filling the space the filter box used.
            if (!isVisible)
            {
                NavigationTreeView.Location = new System.Drawing.Point(0, 0);
                NavigationTreeView.Height = FilesList.Height;
                filterTextBox.Visible = false;
            }
            else
                filterTextBox.Visible = true;
            // In both cases the tree is shown and the second tree view is hidden.
            NavigationTreeView.Visible = true;
            NavigationListView.Visible = false;
        }

        /// <summary>
        /// Searches the navigation tree of every account whose nodes provider supports it
        /// and adds the results under the matching node.
        /// </summary>
        /// <param name="searchTerm"></param>
        private void SearchNavigationTree(string searchTerm)
        {
            // An empty filter is ignored. The filter box normally holds no placeholder here,
            // because focusing it already cleared that text.
            if (string.IsNullOrEmpty(searchTerm))
                return;
            // With exactly one account the results go at the root, matching the single-user layout
            // that has no account rows.
            List<SolvatraAccount> allAccounts = _accounts.GetAllAccounts();
            bool singleAccount = allAccounts.Count == 1;
            Action<TreeNodeCollection> removePreviousSearchNodes = RemovePreviousSearchNodes;
            foreach (SolvatraAccount account in allAccounts)
            {
                ISolvaTraNodesProvider nodesProvider = account.ServiceProvider.UIManager.GetNodesProvider();
                // Accounts whose nodes provider cannot search the tree are skipped.
                if (!(nodesProvider is ISolvaTraSearchableNodeProvider))
                    continue;
                // Each lambda captures its own account, because a C# foreach variable is fresh on
                // each pass; the "SearchResults" tag lets RemovePreviousSearchNodes find this
                // result node later.
                Func<TreeNode> searchAction = () => ((ISolvaTraSearchableNodeProvider)nodesProvider).SearchNavigationTree(account, searchTerm, this, "SearchResults");
                // The async state is null, so tree searches are not tied to currentSearchGuid;
                // every completed search replaces the previous result node under its target.
                searchAction.BeginInvoke(result =>
                {
                    try
                    {
                        // EndInvoke rethrows a provider failure; it is only logged, and the tree
                        // is left unchanged for that account.
                        TreeNode searchResultNode = searchAction.EndInvoke(result);
                        CommonUtilities.InvokeAction(NavigationTreeView, () =>
                        {
                            if (singleAccount)
                            {
                                removePreviousSearchNodes(NavigationTreeView.Nodes);
                                NavigationTreeView.Nodes.Add(searchResultNode);
                                return;
                            }
                            // The result goes under the first child of the root node named after
                            // the account, and only when that child is a ServiceNode; otherwise it
                            // is dropped.
                            TreeNode[] userNodes = NavigationTreeView.Nodes.Find(account.AccountName, false);
                            if (userNodes.Count() == 0 || userNodes[0].Nodes.Count == 0 || !(userNodes[0].Nodes[0] is ServiceNode))
                                return;
                            ServiceNode serviceNode = (ServiceNode)userNodes[0].Nodes[0];
                            removePreviousSearchNodes(serviceNode.Nodes);
                            serviceNode.Nodes.Add(searchResultNode);
                        });
                    }
                    catch (Exception ex)
                    {
                        LoggerManager.Logger.Error(string.Format("An error has occurred while searching the navigation tree: {0}", ex));
                    }
                }, null);
            }
        }

        /// <summary>
        /// Removes the node holding the previous search results from the collection.
        /// </summary>
        /// <param name="nodes"></param>
        private static void RemovePreviousSearchNodes(TreeNodeCollection nodes)
        {
            // Tag values are compared with object.Equals, which compares strings by value.
            // SingleOrDefault throws if more than one node carries the tag, so results are always
            // added after the old node is removed, keeping at most one per collection.
            TreeNode previousSearchNode = nodes.Cast<TreeNode>().SingleOrDefault(node => object.Equals(node.Tag, "SearchResults"));
            if (previousSearchNode != null)
                nodes.Remove(previousSearchNode);
        }

        /// <summary>
        /// Clears the filter box when it still shows the default text.
        /// </summary>
        private void CheckIfRestoreDefaultText()
        {
            // Only the exact placeholder is cleared, and the text turns black for typing; text the
            // user typed is kept.
            if (filterTextBox.Text == SearchTextBoxDefaultText)
            {
                filterTextBox.Text = string.Empty;
                filterTextBox.ForeColor = System.Drawing.Color.Black;
            }
        }

        #region search text box event handlers
        /// <summary>
        /// On arrow down press, moves the focus to the visible navigation tree.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void filterTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Key value 40 is the down arrow named in the summary; the tree gets focus when it is
            // visible, otherwise the second tree view does if visible.
            if (e.KeyValue == 40)
            {
                if (NavigationTreeView.Visible)
                {
                    NavigationTreeView.Focus();
                    return;
                }
                if (NavigationListView.Visible)
                {
                    NavigationListView.Focus();
                }
            }
        }

        /// <summary>
        /// Handles the MouseDown event of the filterTextBox control.
        /// </summary>
        private void filterTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            // Clearing on mouse-down as well as Enter also covers a click into the box while it
            // already has focus.
            CheckIfRestoreDefaultText();
        }

        /// <summary>
        /// Handles the Enter event of the filterTextBox control.
        /// </summary>
        private void filterTextBox_Enter(object sender, EventArgs e)
        {
            CheckIfRestoreDefaultText();
        }

        /// <summary>
        /// Handles the Leave event of the filterTextBox control.
        /// </summary>
        private void filterTextBox_Leave(object sender, EventArgs e)
        {
            // Blank or whitespace-only text turns back into the gray placeholder; for example
            // three spaces become the placeholder text.
            if (filterTextBox.Text.Trim() == string.Empty)
            {
                filterTextBox.Text = SearchTextBoxDefaultText;
                filterTextBox.ForeColor = System.Drawing.Color.Gray;
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the searchTextBox control.
        /// </summary>
        private void searchTextBox_TextChanged(object sender, EventArgs e)
        {
            // The button is enabled for any non-empty text, whitespace included.
            btnSearch.Enabled = !string.IsNullOrEmpty(searchTextBox.Text);
        }

        /// <summary>
        /// Handles the Click event of the btnSearch control.
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            StartSearch();
        }

        /// <summary>
        /// Handles the Click event of the btnRefresh control.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            RefreshAll();
        }


        /// <summary>
        /// Starts the search.
        /// </summary>
        private void StartSearch()
        {
            // StopSearch first drops the old token, then the list and selection are cleared and
            // the counter reset before a new token is issued; the spinner is shrunk to fit the
            // toolbar and shown until RemoveLoadingAnimationIfNoFilesWereFound hides it.
            try
            {
                StopSearch();
                FilesList.Clear();
                Queue.Clear();
                NavigationTreeView.SelectedNode = null;
                _accountsToLoadFilesCount = 0;
                string searchGuid = GenerateSearchGuid();
                waitAnimator.OuterCircleRadius = 6;
                waitAnimator.Visible = true;
                List<SolvatraAccount> allAccounts = _accounts.GetAllAccounts();
                foreach (SolvatraAccount account in allAccounts)
                {
                    Func<List<SolvaTraFileMetadata>> searchAction = null;
                    Func<List<SolvaTraWorkspace>> getWorkspaces = null;
                    // An account that can search all files runs one search. One that can search by
                    // workspace fetches its workspaces first and then searches each; accounts that
                    // can do neither are skipped.
                    if (account.ServiceProvider.Capabilities.CanSearchAllFiles)
                    {
                        // The lambda reads searchTextBox.Text when it runs on the worker, not when
                        // the search starts.
                        searchAction = () => account.ServiceProvider.Search(searchTextBox.Text);
                        SearchOneAccount(searchAction, account, searchGuid);
                    }
                    else if (account.ServiceProvider.Capabilities.CanSearchByWorkspace)
                    {
                        getWorkspaces = () => account.ServiceProvider.GetWorkspaceList();

                        // The workspace fetch is counted on its own, so the counter cannot reach
                        // zero before the per-workspace searches are counted. Example: two
                        // workspaces give 1 for the fetch plus 2 searches, 3 in all; the fetch
                        // ends at 2, each search ends one lower, and at 0 the spinner is hidden.
                        _accountsToLoadFilesCount++;

                        getWorkspaces.BeginInvoke(result =>
                        {
                            try
                            {

                                List<SolvaTraWorkspace> workspaces = getWorkspaces.EndInvoke(result);

                                // The searches for one account's workspaces all share this
                                // search's token.
                                foreach (SolvaTraWorkspace workspace in workspaces)
                                {
                                    SearchOneAccount(() => account.ServiceProvider.Search(searchTextBox.Text, workspace), account, searchGuid);
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggerManager.Logger.Error("An error has occurred while searching for workspaces....", ex);
                            }
                            finally
                            {
                                // This runs after success or failure; an empty workspace list
                                // brings the count straight back down and can hide the spinner at
                                // once.
                                _accountsToLoadFilesCount--;
                                if (_accountsToLoadFilesCount == 0)
                                {
                                    RemoveLoadingAnimationIfNoFilesWereFound(searchGuid);
                                }
                            }
                        }, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("An error has ocurred....", ex);
                // A failure while starting the searches is logged and shown, and the spinner is
                // hidden because no callback may run to hide it.
                MessageBoxHandler.ShowError(TheFollowingErrorHasOccuredWhileSearching, new object[2] { Environment.NewLine, ex.Message });
                waitAnimator.Visible = false;
            }
        }

        /// <summary>
        /// Searches for files/folders using the specified account.
        /// </summary>
        /// <param name="searchAction">The search action.</param>
        /// <param name="account">The account.</param>
        /// <param name="asyncState"></param>
        private void SearchOneAccount(Func<List<SolvaTraFileMetadata>> searchAction, SolvatraAccount account, string asyncState)
        {
            // The count goes up before the work starts, and the finally inside the callback brings
            // it down.
            _accountsToLoadFilesCount++;
            searchAction.BeginInvoke(result =>
            {
                try
                {
                    // A search whose token is no longer current returns here before the inner
                    // finally, so it does not lower the counter; StartSearch sets the counter back
                    // to zero for the next search.
                    if (result.AsyncState == null || result.AsyncState.ToString() != currentSearchGuid)
                    {
                        LoggerManager.Logger.Warn("Search has been cancelled.");
                        return; //search has been cancelled.
                    }
                    try
                    {
                        LoggerManager.Logger.Info("Ending search....");
                        // EndInvoke rethrows a provider failure; the outer catch logs it with the
                        // account name and provider after the inner finally has lowered the
                        // counter.
                        List<SolvaTraFileMetadata> searchResult = searchAction.EndInvoke(result);
                        // An empty result adds nothing to the list but still counts as finished
                        // through the finally.
                        if (searchResult == null || searchResult.Any() != true)
                        {
                            return;
                        }
                        LoggerManager.Logger.Info("Search has finished. Populating with data.");
                        // The columns and items are set through InvokeAction, so results arriving
                        // after the control is disposed are dropped.
                        InvokeAction(() => {
                            FilesList.SetColumns(account.ServiceProvider.UIManager.GetFileListExtraColumns(null));
                            FilesList.SetItems(searchResult, null, account, _fileTypesFilter, false);
                        });
                        
                    }
                    finally
                    {
                        _accountsToLoadFilesCount--;
                        if (_accountsToLoadFilesCount == 0)
                        {
                            // The last outstanding search hides the spinner, but only if its own
                            // token is still current.
                            RemoveLoadingAnimationIfNoFilesWereFound(asyncState);
                        }
                    }

                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Error("An error has ocurred while searching files in account: '{0}' using provider '{1}'",
                                  account.AccountName, account.ServiceProvider, ex);
                }
            }, asyncState);
        }

        /// <summary>
        /// Removes the loading animation if the search async state matches the current search guid id.
        /// </summary>
        /// <param name="id"></param>
        private void RemoveLoadingAnimationIfNoFilesWereFound(string id)
        {
            // Example: search 1 (token g1) is replaced by search 2 (g2); when search 1's last
            // callback passes g1 here, nothing happens and search 2's spinner keeps running.
            if (currentSearchGuid == id)
            {
                InvokeAction(() => waitAnimator.Visible = false);
            }
        }

        /// <summary>
        /// Stops the search.
        /// </summary>
        private void StopSearch()
        {
            // Hides the spinner and sets the token to null, which no async state equals, so every
            // pending file load and search treats itself as cancelled.
            InvokeAction(() => waitAnimator.Visible = false);
            currentSearchGuid = null;
        }

        /// <summary>
        /// Sets the search guid (unique identifier).
        /// </summary>
        /// <returns></returns>
        private string GenerateSearchGuid()
        {
            // Generating a token also makes it current at once, which cancels every operation
            // started under the previous one.
            return currentSearchGuid = Guid.NewGuid().ToString();
        }
        #endregion
        #endregion
        #region load providers
        /// <summary>
        /// Reload children of a service node
        /// </summary>
        /// <param name="serviceNode"></param>
        private void ReloadServiceProviders(TreeNode serviceNode)
        {
            // Searches are stopped first, because the subtree being rebuilt may hold the nodes
            // they would fill.
            ArgChecker.AssertArgNotNull(serviceNode, nameof(serviceNode));
            StopSearch();
            // The account is read from the Tag of the containing root node; if that Tag is not an
            // account, nothing is reloaded.
            TreeNode userRootNode = FindUserRootNode(serviceNode);
            var account = userRootNode.Tag as SolvatraAccount;
            if (account == null)
            {
                return;
            }
            // The old children are replaced by one LoadingNode and the node is expanded, so the
            // user sees the placeholder until OnLoadFinish puts in the fresh folders.
            userRootNode.Nodes.Clear();
            var loadingNode = new LoadingNode(NavigationTreeView, account.ServiceProvider);
            userRootNode.Nodes.Add(loadingNode);
            userRootNode.Expand();
            AddProvidersToFolderTree(account, userRootNode);
        }

        /// <summary>
        /// Loads a provider in the "Folders" <see cref="NavigationTreeView"/>.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="loadingNode"></param>
        /// <exception cref="ArgumentNullException"></exception>
        private void AddProvidersToFolderTree(SolvatraAccount account, TreeNode loadingNode)
        {
            // A null loadingNode means the loaded nodes replace the tree's root collection, as in
            // the single-account layout.
            ArgChecker.AssertArgNotNull(account, nameof(account));
            ISolvaTraNodesProvider nodesProvider = account.ServiceProvider.UIManager.GetNodesProvider();
            // The account is listed in both places before the request starts, so navigation stays
            // disabled until the matching OnLoadFinish removes it.
            LoadingAccounts.Add(account);
            _pendingLoads.Add(account);
            // The completion goes through InvokeAction; once the control is disposed OnLoadFinish
            // never runs, and Dispose removes the account from the shared list instead.
            nodesProvider.GetFolderNodesAsync(account, this, loadedRootNode => 
                InvokeAction(() => OnLoadFinish(loadedRootNode, loadingNode, account))
            );
        }

        /// <summary>
        /// Executes the action specified in a delegate when the load operation finishes.
        /// </summary>
        /// <param name="loadedRootNode">The loaded root node.</param>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="account">The account.</param>
        private void OnLoadFinish(TreeNode loadedRootNode, TreeNode parentNode, SolvatraAccount account)
        {

            // Each finished load removes one entry for its account from the shared and
            // per-instance lists, even when its result is null or the control is hidden.
            if (LoadingAccounts.Contains(account))
                LoadingAccounts.Remove(account);
            _pendingLoads.Remove(account);


            //Stop any disabling operations ocurring while loading if all providers have finished loading.
            if (LoadingAccounts.Count == 0)
            {
                LockNavigation = false;
                filterTextBox.Enabled = true;
                NavigationTreeView.ShowLines = true;
                searchTextBox.Enabled = true;
            }

            // A null result leaves the LoadingNode placeholder in place.
            if (loadedRootNode == null)
                return;

            // A hidden control also keeps its placeholder; for the single-account layout
            // LoadBrowser later sees the lone root LoadingNode and reloads.
            if (!Visible)
                return; /* if this control is not visible do not continue to do hard work,
                           i.e. don't run loops, etc. */

            //Remove loading folders from tree.
            if (parentNode != null)
                parentNode.Nodes.Clear();
            else
                NavigationTreeView.Nodes.Clear();

            // Each child of the loaded root is added to the target collection, the tree root when
            // parentNode is null.
            if (loadedRootNode.Nodes.Count != 0)
            {
                //Moves the nodes from the loaded node into the tree.
                foreach (TreeNode node in loadedRootNode.Nodes)
                {
                    if (parentNode == null)
                        NavigationTreeView.Nodes.Add(node);
                    else
                        parentNode.Nodes.Add(node);
                }

                //If it is a node pointing to a directory expand it (i.e. IsFileContainer is true).
                if (parentNode != null && parentNode.Nodes.Count != 0
                    && parentNode.Nodes[0] is SolvaTraNode && ((SolvaTraNode)parentNode.Nodes[0]).IsFileContainer)
                    parentNode.Nodes[0].Expand();
            }
        }

        #endregion
        #region drag and drop
        /// <summary>
        /// The node currently under the drag pointer that accepts drops; DragDrop uses it as the
        /// drop target and resets it afterwards.
        /// </summary>
        private TreeNode _onlineItem;

        /// <summary>
        /// Bundles the drop target with the list items being dragged; SelectedItems stays null when
        /// a tree node is dragged.
        /// </summary>
        private struct MoveData
        {
            public TreeNode DroppedNode;
            public ListView.SelectedListViewItemCollection SelectedItems;
        }

        /// <summary>
        /// Handles drag and drop over movement
        /// </summary>
        private void folderTreeView_DragOver(object sender, DragEventArgs e)
        {
            // Scrolling is checked on every DragOver, so holding the pointer near an edge keeps
            // scrolling.
            ScrollTreeViewWhileDragging();
            System.Drawing.Point dropPoint = NavigationTreeView.PointToClient(new System.Drawing.Point(e.X, e.Y));
            SolvaTraNode item = (SolvaTraNode)NavigationTreeView.GetNodeAt(dropPoint);
            if (item != null && item.CanDrop)
            {
                // The gray highlight is set only when the target changes from an earlier one, and
                // the previous target gets the tree's back colour again.
                if (_onlineItem != null && item != _onlineItem)
                {
                    _onlineItem.BackColor = NavigationTreeView.BackColor;
                    item.BackColor = Color.LightGray;
                }
                _onlineItem = item;
                e.Effect = DragDropEffects.Move;
                return;
            }
            // Leaving any droppable node clears the highlight and forgets the target, and the
            // effect becomes None, so a drop there is refused.
            if (_onlineItem != null)
            {
                _onlineItem.BackColor = NavigationTreeView.BackColor;
                _onlineItem = null;
            }
            e.Effect = DragDropEffects.None;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Scrolls up or down depending on the position of the y coord.
        /// </summary>
        private void ScrollTreeViewWhileDragging()
        {
            // The pointer is converted to tree coordinates, and a band of 20 pixels at each edge
            // triggers one scroll step per call. Example: with a height of 273, a pointer at Y 260
            // gives 280, which exceeds 273, so the tree scrolls down; with Top at 22 the upper
            // band is Y below 42.
            System.Drawing.Point cursorLocation = NavigationTreeView.PointToClient(Cursor.Position);

            //If our cursor is near the bottom of the control, scroll down a bit
            if (cursorLocation.Y + 20 > NavigationTreeView.Height)
            {
                SendMessage(NavigationTreeView.Handle, 0x115, 1, 0);
            }
            //If our cursor is near the top of the control, scroll up a bit
            else if (cursorLocation.Y < NavigationTreeView.Top + 20)
            {
                SendMessage(NavigationTreeView.Handle, 0x115, 0, 0);
            }
        }

        /// <summary>
        /// Handles drag and drop events
        /// </summary>
        private void folderTreeView_DragDrop(object sender, DragEventArgs e)
        {
            // The highlight is removed before any check, so a refused drop leaves no gray node
            // behind.
            if (_onlineItem != null)
            {
                _onlineItem.BackColor = NavigationTreeView.BackColor;
            }
            // Both the drop target and the drag source (the selected node) must be SolvaTraNode,
            // because the casts below depend on it.
            if (!(_onlineItem is SolvaTraNode) || !(NavigationTreeView.SelectedNode is SolvaTraNode))
            {
                LoggerManager.Logger.Error("An error occured while attempting to move a folder through drag and drop. One of the nodes is not a valid node.");
                return;
            }
            // Items dragged from the files list arrive as a list-view selection; anything else is
            // treated as a tree node dragged within the tree.
            if (e.Data.GetDataPresent(typeof(ListView.SelectedListViewItemCollection)))
            {
                // The selected node is the drag source, either the folder whose files are listed
                // or the node ItemDrag selected.
                if (!CompareNodesOwnerAccount(NavigationTreeView.SelectedNode, _onlineItem))
                {
                    MessageBoxHandler.ShowWarn("You cannot move folders/files between different accounts.", new object[0]);
                    return;
                }
                // The move methods call the provider through CurrentAccount, so it is set to the
                // target's account first.
                CurrentAccount = ((SolvaTraNode)_onlineItem).Account;
                var moveFileData = new MoveData
                {
                    DroppedNode = _onlineItem,
                    SelectedItems = (ListView.SelectedListViewItemCollection)e.Data.GetData(typeof(ListView.SelectedListViewItemCollection))
                };
                MoveFilesToOtherFolder(moveFileData);
            }
            else
            {
                // Here CurrentAccount is assigned before the account check, so it holds the
                // target's account even when the drop is refused.
                CurrentAccount = ((SolvaTraNode)_onlineItem).Account;
                var moveFileData = new MoveData
                {
                    DroppedNode = _onlineItem
                };
                if (!CompareNodesOwnerAccount(NavigationTreeView.SelectedNode, moveFileData.DroppedNode))
                {
                    MessageBoxHandler.ShowWarn("You cannot move folders between different accounts.", new object[0]);
                    return;
                }
                MoveFolderToOtherFolder(moveFileData);
            }
            _onlineItem = null;
        }

        /// <summary>
        /// Handles drag and drop enter events
        /// </summary>
        private void folderTreeView_DragEnter(object sender, DragEventArgs e)
        {
            // Every drag entering the tree starts as Move; DragOver then narrows it to None away
            // from droppable nodes.
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Handles drag and drop start events
        /// </summary>
        private void folderTreeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Only a left-button drag of a SolvaTraNode starts a move.
            if (e.Button != MouseButtons.Left) 
                return;
            if (!(e.Item is SolvaTraNode)) 
                return;

            var node = (SolvaTraNode)e.Item;
            // The dragged node is selected before the drag begins, because DragDrop treats the
            // selected node as the source.
            NavigationTreeView.SelectedNode = (TreeNode)e.Item;
            if (node.CanDrag)
            {
                ((TreeView)sender).DoDragDrop(e.Item, DragDropEffects.Move);
            }
        }
        /// <summary>
        /// Moves the files to the other node (usually a folder).
        /// </summary>
        /// <param name="moveFileData">The event argument description.</param>
        private void MoveFilesToOtherFolder(MoveData moveFileData)
        {
            
            SolvaTraFolder targetFolder = ((SolvaTraNode)moveFileData.DroppedNode).Folder;
            // The source is the selected node's folder, whose files are listed; dropping onto that
            // same folder does nothing.
            SolvaTraFolder sourceFolder = ((SolvaTraNode)NavigationTreeView.SelectedNode).Folder;
            if(targetFolder == sourceFolder)
            {
                return;
            }
            var items = new List<SolvaTraDocumentListItem>();
            // Each dragged list item is cast to SolvaTraDocumentListItem so its file metadata can
            // be reached.
            foreach(ListViewItem selectedItem in moveFileData.SelectedItems)
            {
                items.Add((SolvaTraDocumentListItem) selectedItem);
            }
            // RunWithWaitForm runs the moves behind a wait form and returns the exception they
            // raised, or null.
            Exception ex = WaitFormHandler.RunWithWaitForm("Moving files...", () =>
            {
                foreach (SolvaTraDocumentListItem item in items)
                {
                    // The files move one at a time; if a move throws, the files already moved stay
                    // moved and the remaining ones are not tried.
                    CurrentAccount.ServiceProvider.MoveFile(item.FileMetadata, sourceFolder, targetFolder);
                    // The tree, the caches and the list are updated on the tree's thread after
                    // each successful move.
                    NavigationTreeView.Invoke(new Action(() =>
                    {
                        var itemToMove = (SolvaTraNode)moveFileData.DroppedNode;
                        var originNode = (SolvaTraNode)NavigationTreeView.SelectedNode;
                        // The file is added to the target's cache only when the cache is already
                        // filled; an empty cache counts as not loaded, so the target fetches its
                        // files afresh when next opened.
                        if (itemToMove.Folder.Files.Count != 0)
                        {
                            itemToMove.Folder.Files.Add(item.FileMetadata);
                        }
                        // The file leaves the source cache and the visible list, so the list
                        // matches the provider without a reload.
                        originNode.Folder.Files.Remove(item.FileMetadata);
                        FilesList.RemoveItem(item.FileMetadata);
                    }));
                }
            });

            if (ex != null)
            {
                LoggerManager.Logger.DebugException("Exception at moving files from various sources...", ex);
                MessageBoxHandler.ShowError("The following error has ocurred while moving the files(s):" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Moves the folders to other folder.
        /// </summary>
        /// <param name="moveFileData">The event argument description.</param>
        private void MoveFolderToOtherFolder(MoveData moveFileData)
        {
            // itemToMove is the drop target and originNode the dragged node, the current
            // selection.
            SolvaTraNode itemToMove = (SolvaTraNode)moveFileData.DroppedNode;
            SolvaTraFolder targetFolder = itemToMove.Folder;
            SolvaTraNode originNode = (SolvaTraNode)NavigationTreeView.SelectedNode;
            SolvaTraFolder draggedFolder = originNode.Folder;

            // A node tagged "Workspaces" cannot be moved and gets an error message.
            if (originNode.Tag != null && originNode.Tag.ToString() == "Workspaces")
            {
                MessageBoxHandler.ShowError("SolvaTra Error", "Cannot move Sharepoint workspaces.");
                return;
            }
            // Dropping a folder onto its own folder does nothing.
            if (targetFolder.Equals(draggedFolder))
            {
                return;
            }
            Exception exception = WaitFormHandler.RunWithWaitForm(string.Format("Moving {0}...", draggedFolder.Name), () =>
            {
                // The provider call uses CurrentAccount, which DragDrop set to the target's
                // account after checking both nodes share it.
                CurrentAccount.ServiceProvider.MoveFolder(draggedFolder, targetFolder);
            });
            if (exception != null)
            {
                LoggerManager.Logger.DebugException("Exception at moving a folder...", exception);
                MessageBoxHandler.ShowError("The following error has ocurred while moving the folder:" + Environment.NewLine + exception.Message);
            }
            else
            {
                // On success the node is moved under the target right away, then the whole account
                // subtree is reloaded from the provider, which replaces this local move with the
                // provider's view.
                originNode.Remove();
                itemToMove.Nodes.Add(originNode);
                ReloadServiceProviders(FindUserRootNode(NavigationTreeView.SelectedNode));
            }
        }
        #endregion

        #region Component Designer generated code
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Shows the selected folder's files or the search results; its file events are re-raised
        /// by this control.
        /// </summary>
        private FilesListView FilesList;
        private System.Windows.Forms.SplitContainer SplitContainerControl;
        private System.Windows.Forms.TextBox searchTextBox;
        /// <summary>
        /// Public so hosts can reach the tree directly; the NavigationTree property returns the
        /// same instance.
        /// </summary>
        public FlickerFreeTreeView NavigationTreeView;
        private DevExpress.XtraEditors.SimpleButton btnSearch;
        private SolvaTra.Common.LoadingCircle waitAnimator;
        private DevExpress.XtraEditors.SimpleButton btnRefresh;
        private System.Windows.Forms.TextBox filterTextBox;
        /// <summary>
        /// A second tree that shares the ImageList and the AfterSelect handler; SearchBarVisibility
        /// hides it.
        /// </summary>
        private FlickerFreeTreeView NavigationListView;
        private System.Windows.Forms.ImageList imageList;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only when called from Dispose, not from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                // This instance's unfinished loads are removed from the shared list, because their
                // OnLoadFinish will never run after disposal and the list would otherwise stay
                // non-empty for every other browser.
                foreach (SolvatraAccount account in _pendingLoads)
                    LoadingAccounts.Remove(account);
                _pendingLoads.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a toolbar row at the top with refresh button, spinner, search box and
        /// search button, above a split container holding the filter box and both trees on the left
        /// and the files list on the right. It also wires every tree, text box, button and list
        /// event handler this class depends on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SolvaTraFileBrowser));
            this.SplitContainerControl = new System.Windows.Forms.SplitContainer();
            this.filterTextBox = new System.Windows.Forms.TextBox();
            this.NavigationTreeView = new FlickerFreeTreeView();
            this.NavigationListView = new FlickerFreeTreeView();
            this.FilesList = new FilesListView();
            this.searchTextBox = new System.Windows.Forms.TextBox();
            this.btnSearch = new DevExpress.XtraEditors.SimpleButton();
            this.btnRefresh = new DevExpress.XtraEditors.SimpleButton();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.waitAnimator = new SolvaTra.Common.LoadingCircle();
            this.SplitContainerControl.Panel1.SuspendLayout();
            this.SplitContainerControl.Panel2.SuspendLayout();
            this.SplitContainerControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // SplitContainerControl
            // 
            this.SplitContainerControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.SplitContainerControl.Location = new System.Drawing.Point(0, 25);
            this.SplitContainerControl.Name = "SplitContainerControl";
            // 
            // SplitContainerControl.Panel1
            // 
            this.SplitContainerControl.Panel1.Controls.Add(this.filterTextBox);
            this.SplitContainerControl.Panel1.Controls.Add(this.NavigationTreeView);
            this.SplitContainerControl.Panel1.Controls.Add(this.NavigationListView);
            // 
            // SplitContainerControl.Panel2
            // 
            this.SplitContainerControl.Panel2.Controls.Add(this.FilesList);
            this.SplitContainerControl.Size = new System.Drawing.Size(529, 295);
            this.SplitContainerControl.SplitterDistance = 176;
            this.SplitContainerControl.TabIndex = 5;
            // 
            // filterTextBox
            // 
            this.filterTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.filterTextBox.Enabled = false;
            this.filterTextBox.ForeColor = System.Drawing.Color.Gray;
            this.filterTextBox.Location = new System.Drawing.Point(1, 0);
            this.filterTextBox.Name = "filterTextBox";
            this.filterTextBox.Size = new System.Drawing.Size(174, 21);
            this.filterTextBox.TabIndex = 4;
            this.filterTextBox.Enter += new System.EventHandler(this.filterTextBox_Enter);
            this.filterTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.filterTextBox_KeyDown);
            this.filterTextBox.Leave += new System.EventHandler(this.filterTextBox_Leave);
            this.filterTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.filterTextBox_MouseDown);
            // 
            // NavigationTreeView
            // 
            this.NavigationTreeView.AllowDrop = true;
            this.NavigationTreeView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.NavigationTreeView.HideSelection = false;
            this.NavigationTreeView.Location = new System.Drawing.Point(0, 22);
            this.NavigationTreeView.Name = "NavigationTreeView";
            this.NavigationTreeView.Size = new System.Drawing.Size(176, 273);
            this.NavigationTreeView.TabIndex = 5;
            this.NavigationTreeView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.folderTreeView_BeforeCollapse);
            this.NavigationTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.folderTreeView_BeforeExpand);
            this.NavigationTreeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.folderTreeView_AfterExpand);
            this.NavigationTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.folderTreeView_ItemDrag);
            this.NavigationTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.folderTreeView_AfterSelect);
            this.NavigationTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.folderTreeView_NodeMouseClick);
            this.NavigationTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.folderTreeView_DragDrop);
            this.NavigationTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.folderTreeView_DragEnter);
            this.NavigationTreeView.DragOver += new System.Windows.Forms.DragEventHandler(this.folderTreeView_DragOver);
            this.NavigationTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.folderTreeView_MouseDown);
            // 
            // NavigationListView
            // 
            this.NavigationListView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.NavigationListView.Location = new System.Drawing.Point(0, 22);
            this.NavigationListView.Name = "NavigationListView";
            this.NavigationListView.Size = new System.Drawing.Size(176, 273);
            this.NavigationListView.TabIndex = 2;
            this.NavigationListView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.folderTreeView_AfterSelect);
            // 
            // FilesList
            // 
            this.FilesList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FilesList.Location = new System.Drawing.Point(0, 0);
            this.FilesList.Name = "FilesList";
            this.FilesList.Size = new System.Drawing.Size(349, 295);
            this.FilesList.TabIndex = 6;
            this.FilesList.OnFileSelected += new FileSelected(this.FileSelectedInList);
            this.FilesList.OnFileDoubleClick += new FileDoubleClick(this.NewFileCreated);
            this.FilesList.OnFilesAdded += new FilesAdded(this.FilesListFilesAdded);
            // 
            // searchTextBox
            // 
            this.searchTextBox.AcceptsReturn = true;
            this.searchTextBox.AcceptsTab = true;
            this.searchTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.searchTextBox.Enabled = false;
            this.searchTextBox.Location = new System.Drawing.Point(267, 1);
            this.searchTextBox.Name = "searchTextBox";
            this.searchTextBox.Size = new System.Drawing.Size(207, 21);
            this.searchTextBox.TabIndex = 2;
            this.searchTextBox.TextChanged += new System.EventHandler(this.searchTextBox_TextChanged);
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnSearch.Enabled = false;
            this.btnSearch.Location = new System.Drawing.Point(476, 0);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(52, 22);
            this.btnSearch.TabIndex = 3;
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.ImageIndex = 1;
            this.btnRefresh.Location = new System.Drawing.Point(0, 0);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(52, 22);
            this.btnRefresh.TabIndex = 1;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.ToolTip = "Refresh";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList.ImageStream");
            this.imageList.TransparentColor = System.Drawing.Color.Black;
            this.imageList.Images.SetKeyName(0, "search");
            this.imageList.Images.SetKeyName(1, "refresh");
            // 
            // waitAnimator
            // 
            this.waitAnimator.Active = true;
            this.waitAnimator.Color = System.Drawing.Color.Green;
            this.waitAnimator.InnerCircleRadius = 5;
            this.waitAnimator.Location = new System.Drawing.Point(241, 3);
            this.waitAnimator.Name = "waitAnimator";
            this.waitAnimator.NumberSpoke = 12;
            this.waitAnimator.OuterCircleRadius = 11;
            this.waitAnimator.RotationSpeed = 120;
            this.waitAnimator.Size = new System.Drawing.Size(22, 22);
            this.waitAnimator.SpokeThickness = 2;
            this.waitAnimator.StylePreset = SolvaTra.Common.LoadingCircle.StylePresets.MacOSX;
            this.waitAnimator.TabIndex = 9;
            this.waitAnimator.Text = "waitAnimator";
            this.waitAnimator.Visible = false;
            // 
            // SolvaTraFileBrowser
            // 
            this.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Appearance.Options.UseFont = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.waitAnimator);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.searchTextBox);
            this.Controls.Add(this.SplitContainerControl);
            this.DoubleBuffered = true;
            this.Name = "SolvaTraFileBrowser";
            this.Size = new System.Drawing.Size(529, 320);
            this.SplitContainerControl.Panel1.ResumeLayout(false);
            this.SplitContainerControl.Panel1.PerformLayout();
            this.SplitContainerControl.Panel2.ResumeLayout(false);
            this.SplitContainerControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
