/*
 * Builds the navigation tree's contents for an account. The account's workspace list is fetched on
 * a background delegate call. The tree nodes are then built through CommonUtilities.InvokeAction
 * against the tree view. The root holds a favorites node, a recent-documents node and one node per
 * workspace, sorted by name. The finished root is handed to onFoldersRetrieved. Failures are
 * handled inside the async callback, and the caller's callback is not invoked on failure.
 */
using System;
using System.Windows.Forms;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Offline;
using SolvaTra.Common.Utilities;
using SolvaTra.FileBrowser.Base;
using SolvaTra.FileBrowser.Instances.Nodes;
using SolvaTra.Common.Log;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager {
	class VelnoDorNodesProvider : ISolvaTraNodesProvider {
		public void GetFolderNodesAsync(SolvatraAccount account, ISolvaTraFileBrowser fileBrowser,
		Action<TreeNode> onFoldersRetrieved) {
            ISolvaTraServiceProvider serviceProviderPointer = account.ServiceProvider;
            TreeView parentTreeView = fileBrowser.NavigationTree;
            ArgChecker.AssertArgNotNull(serviceProviderPointer, "serviceProviderPointer");
            ArgChecker.AssertArgNotNull(parentTreeView, "parentTreeView");
			ArgChecker.AssertArgNotNull(onFoldersRetrieved, "onFoldersRetrieved");
            // BeginInvoke on this delegate runs GetWorkspaceList asynchronously. The lambda passed
            // to it is the completion callback, so the method returns before the workspaces are
            // loaded.
            Func<System.Collections.Generic.List<SolvaTraWorkspace>> func = ()=> serviceProviderPointer.GetWorkspaceList();
	        func.BeginInvoke((result) =>
	        {
	            try {
	                // EndInvoke rethrows any exception raised by GetWorkspaceList, which is why
	                // the catch blocks below handle service failures.
	                var workspaces = func.EndInvoke(result);
	                CommonUtilities.InvokeAction(parentTreeView, () =>
	                {
	                    var node = new TreeNode();
	                    node.Nodes.Add(new VelnoDorFavoritesNode(parentTreeView, serviceProviderPointer));
	                    node.Nodes.Add(new VelnoDorRecentDocumentsNode(parentTreeView, serviceProviderPointer));
	                    // Sorting uses string.CompareTo, a culture-sensitive comparison. It
	                    // reorders the returned list in place.
	                    workspaces.Sort((o, @as) => o.Name.CompareTo(@as.Name));
	                    foreach (var workSpace in workspaces) {
	                        node.Nodes.Add(new VelnoDorWorkspaceNode(workSpace, serviceProviderPointer, parentTreeView));
	                        // LastNode is the workspace node just added. A LoadingNode child is
	                        // placed under it so it shows as expandable before its real children
	                        // are loaded.
	                        node.LastNode.Nodes.Add(new LoadingNode(parentTreeView, serviceProviderPointer));
	                    }

	                    onFoldersRetrieved.Invoke(node);
	                });
	            }
	            catch (SolvaTraOfflineException ex) {
	                LoggerManager.Logger.Info("FolderProvider.GetFolderNodesAsync.ServiceOffiline()", ex);
	                SolvaTraCachingManager.Instance.SetStatus(ServerStatuses.Offline);
	            }
	            catch (Exception ex) {
	                LoggerManager.Logger.Debug("FolderProvider.GetFolderNodesAsync.Exception()", ex);
	                MessageBoxHandler.ShowError("An error has occurred while loading folders: {0}" , ex.Message);
	            }
	        }, null);
		}

        public void InitializeServiceNode(TreeNode serviceNode, SolvatraAccount account, ISolvaTraFileBrowser fileBrowser)
        {
        }

        public SolvaTraDocumentListItem GetDocumentListItem(SolvaTraFileMetadata file, SolvaTraFolder folder, SolvatraAccount account)
        {
            return SolvaTraDocumentListItem.GetDefault(file, folder, account);
        }

		/// <summary>
		/// Nodes are built recursively, so the node depth matches the folder depth. Each level's
		/// list is sorted in place by name before its nodes are created, which mutates the folders
		/// passed in.
		/// </summary>
		private void AttachSubFoldersToNode(System.Collections.Generic.List<SolvaTraFolder> folders, TreeNode node, ISolvaTraServiceProvider serviceProviderPointer, TreeView parentTreeView) {
		    folders.Sort((o, @as) => o.Name.CompareTo(@as.Name));
			foreach (var folder in folders) {
				var newNode = new VelnoDorFolderNode(folder, serviceProviderPointer, parentTreeView);
				node.Nodes.Add(newNode);
				AttachSubFoldersToNode(folder.Folders, newNode, serviceProviderPointer, parentTreeView);
			}
		}
	}
}
