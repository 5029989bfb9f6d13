/*
 * Supplies the file browser's tree with Google Sites workspaces for an account and lets the user
 * create new ones. InitializeServiceNode puts a context menu on the service node whose one item
 * runs AddSite. GetFolderNodesAsync fetches the workspace list through a delegate's BeginInvoke.
 * It then builds a name-sorted root of GoogleSiteNode children, each with a LoadingNode
 * placeholder, and passes it to the callback through the browser's InvokeAction. Navigation stays
 * locked while the list is handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using SolvaTra.Common.Config;
using SolvaTra.Common.Constants;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Objects;

using SolvaTra.FileBrowser.Base;
using SolvaTra.FileBrowser.Instances.Nodes;

using Google.GData.Client;

using IconsManager;

using Solvatra.Providers.ServiceProviders.Google.Common.GoogleNode;
using Solvatra.Providers.ServiceProviders.Google.GoogleSites.UIManager;

namespace GoogleSitesProviders
{
    class GoogleSitesNodesProvider : ISolvaTraNodesProvider
    {
        /// <summary>
        /// Replaces any context menu already on serviceNode. The lambda captures all three
        /// arguments, so each click acts on this node and account.
        /// </summary>
        public void InitializeServiceNode(TreeNode serviceNode, SolvatraAccount account, ISolvaTraFileBrowser parentFileBrowser)
        {
            var menuItem = new MenuItem("Add Site...");
            menuItem.Click +=
                (o, args) => { AddSite(serviceNode, account, parentFileBrowser); };
            var additionalOptionsContextMenu = new ContextMenu();
            additionalOptionsContextMenu.MenuItems.Add(menuItem);
            serviceNode.ContextMenu = additionalOptionsContextMenu;
        }

        /// <summary>
        /// Returns at once. The callback later receives a populated root node, an empty root node,
        /// or null when the fetch throws.
        /// </summary>
        public void GetFolderNodesAsync(SolvatraAccount account, ISolvaTraFileBrowser fileBrowserInstance, Action<TreeNode> onFoldersRetrieved)
        {
            Func<List<SolvaTraWorkspace>> func = () =>
            {
                return account.ServiceProvider.GetWorkspaceList();
            };

            func.BeginInvoke
            (
                result =>
                {
                    try
                    {
                        List<SolvaTraWorkspace> siteFeeds = func.EndInvoke(result);

                        // A null or empty list adds no nodes: the message is shown and
                        // onFoldersRetrieved gets an empty root node, so the browser ends the load.
                        if (siteFeeds == null || !siteFeeds.Any())
                        {
                            // The empty-list message depends on the provider. If it can create
                            // workspaces, the message suggests adding a site and approving drive
                            // access; otherwise it uses the no-documents text.
                            if (account.ServiceProvider.Capabilities.CanCreateWorkSpaces)
                            {
                                StringBuilder sb = new StringBuilder(Strings.SitesEmptyServerPutSite);
                                sb.Append(Environment.NewLine);
                                sb.Append(Environment.NewLine);
                                sb.Append(Strings.SitesEmptyServerApproveDriveAccess);

                                MessageBoxHandler.ShowInfo(sb.ToString());
                            }
                            else
                            {
                                StringBuilder sb = new StringBuilder(Strings.SitesEmptySolarCallNoDocs);
                                sb.Append(Environment.NewLine);
                                sb.Append(Environment.NewLine);
                                sb.Append(Strings.SitesEmptySolarCallQuestion);

                                MessageBoxHandler.ShowInfo(sb.ToString());
                            }
                            Action emptyResult = () => onFoldersRetrieved(new TreeNode());
                            fileBrowserInstance.InvokeAction(emptyResult);
                        }
                        else
                        {
                            // comparing based on name              
                            Action actionResult = () =>
                            {
                                TreeNode rootNode = new TreeNode();

                                // Sorts the list returned by the provider in place by name with
                                // string.CompareTo, which is culture-sensitive; a workspace with a
                                // null Name would throw here.
                                siteFeeds.Sort((o,n) => o.Name.CompareTo(n.Name));

                                foreach (var siteFeed in siteFeeds)
                                {
                                    rootNode.Nodes.Add(new GoogleSiteNode(siteFeed, account, fileBrowserInstance));
                                    // LastNode is the site node just added, so each site gets
                                    // exactly one LoadingNode child. GoogleSiteNode.ExpandNode
                                    // looks for that single placeholder before fetching the site's
                                    // folders.
                                    rootNode.LastNode.Nodes.Add(new LoadingNode(fileBrowserInstance.NavigationTree, account.ServiceProvider));
                                }
                                fileBrowserInstance.LockNavigation = true;
                                onFoldersRetrieved(rootNode);
                            };

                            fileBrowserInstance.InvokeAction(actionResult);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged at debug level and shown to the user, then the
                        // callback gets null instead of a node.
                        LoggerManager.Logger.DebugException(Strings.EMPTY_SITES_LIST, ex);
                        MessageBoxHandler.ShowError(Strings.UNABLE_TO_PROCESS_SITES_LIST, ex.Message);
                        onFoldersRetrieved(null);
                    }
                    finally
                    {
                        fileBrowserInstance.LockNavigation = false;
                    }
                }, 
                null
            );
        }

        /// <summary>
        /// Adds nothing provider-specific; the default list item is built from the file, its parent
        /// folder and the account.
        /// </summary>
        public SolvaTraDocumentListItem GetDocumentListItem(SolvaTraFileMetadata file, SolvaTraFolder ParentFolder, SolvatraAccount account) { return SolvaTraDocumentListItem.GetDefault(file, ParentFolder, account); }

        /// <summary>
        /// Returns without side effects if the user cancels the input dialog. Otherwise
        /// CreateWorkspace runs under a wait form, which hands back any exception instead of
        /// throwing it.
        /// </summary>
        private static void AddSite(TreeNode serviceNode, SolvatraAccount account, ISolvaTraFileBrowser parentFileBrowser)
        {
            string siteName;
            var csFolderNameDialog = new InputForm(SolvatraText.GoogleSitesAddSitePopupTitle, SolvatraText.GooglesitesAddSitePopupText);
            if (DialogResult.OK != csFolderNameDialog.ShowDialog(out siteName)) return;

            SolvaTraWorkspace wSpace = null;

            var exception = WaitFormHandler.RunWithWaitForm
            (
                SolvatraText.GoogleSitesCreatingSiteProgressText,
                () =>
                {
                    wSpace = account.ServiceProvider.CreateWorkspace(siteName);
                }
            );

            if (exception != null)
            {
                MessageBoxHandler.ShowError(SolvatraText.GooglesitesAddSiteError, exception.Message);
            }
            else
            {
                // When the service node's first child is still a LoadingNode, the site has been
                // created on the server but no tree node is added here.
                if (serviceNode.Nodes.Count > 0 && serviceNode.Nodes[0] is LoadingNode)
                    return;
                // The new site node gets its own LoadingNode child so its folders load on first
                // expansion, like sites built in GetFolderNodesAsync.
                var siteNode = new GoogleSiteNode(wSpace, account, parentFileBrowser);
                var loadingNode = new LoadingNode(parentFileBrowser.NavigationTree, account.ServiceProvider);
                siteNode.Nodes.Add(loadingNode);

                serviceNode.Nodes.Add(siteNode);
            }
        }
    }
}
