/*
 * Builds the folder tree for a docs account in the file browser. GetFolderNodesAsync asks the
 * account's service provider for its folder list on a thread-pool thread, then hands tree building
 * to the file browser's InvokeAction. The first returned folder becomes the root: it is wrapped in
 * a node labelled "[doclist]" under an unlabelled holder node, and AddFolderNodes walks its
 * subfolders recursively. The callback gets the holder node on success or null on failure. The
 * browser's LockNavigation flag is cleared once the background work ends, whether it succeeded or
 * not.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Solvatra.Providers.ServiceProviders.Google.Common.GoogleNode;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.FileBrowser.Base;

namespace GoogleDocsNodes
{
    /// <summary>
    /// SolvatraNodesProvider for GoogleDocs
    /// </summary>
    internal class GoogleDocsNodesProvider : ISolvaTraNodesProvider
    {
        /// <summary>
        /// Gets the google doc ids nodes.
        /// </summary>
        /// <param name="folders">The folders.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="account">The account.</param>
        /// <param name="fileBrowserInstance">The file browser instance.</param>
        private void AddFolderNodes(List<SolvaTraFolder> folders, TreeNode parent, SolvatraAccount account, ISolvaTraFileBrowser fileBrowserInstance)
        {
            // sort folders
            folders.Sort((o, x) => o.Name.CompareTo(x.Name));
            // The list was sorted in place just above with string.CompareTo, so the caller's list
            // order changes too. Each folder gets its node before its children are added, so the
            // tree is built depth-first and the recursion goes as deep as the folders are nested.
            foreach (var folder in folders)
            {
                GoogleFolderNode node = new GoogleFolderNode(folder, account, fileBrowserInstance);
                parent.Nodes.Add(node);
                AddFolderNodes(folder.Folders, node, account, fileBrowserInstance);
            }
        }

        #region ISolvaTraNodesProvider Members

        /// <summary>
        /// Gets the node Folders async.
        /// </summary>
        /// <param name="account">The account reference.</param>
        /// <param name="fileBrowserInstance">The file browser.</param>
        /// <param name="onFoldersRetrieved">Call back</param>
        public void GetFolderNodesAsync(SolvatraAccount account, ISolvaTraFileBrowser fileBrowserInstance, Action<TreeNode> onFoldersRetrieved)
        {
            // The arguments are checked before any background work starts, so bad input fails on
            // the calling thread rather than inside the callback.
            ArgChecker.AssertArgNotNull(account, "account");
            ArgChecker.AssertArgNotNull(fileBrowserInstance, "fileBrowserInstance");
            ArgChecker.AssertArgNotNull(onFoldersRetrieved, "onFoldersRetrieved");

            Func<List<SolvaTraFolder>> asyncAction = (() => account.ServiceProvider.GetFoldersList());

            // The completion callback runs on a thread-pool thread, so nothing in it may touch the
            // tree directly; UI work goes through InvokeAction below.
            asyncAction.BeginInvoke(result =>
                {
                    try
                    {
                        // EndInvoke rethrows any exception from GetFoldersList, which the catch
                        // below turns into an error message and a null callback.
                        List<SolvaTraFolder> Folders = asyncAction.EndInvoke(result);
                        Action updateAction = (() =>
                        {
                            //create a virtual node
                            TreeNode nodes = new TreeNode();
                            // The provider's first folder is taken as the root, and its display
                            // text is replaced by the fixed marker.
                            GoogleFolderNode node = new GoogleFolderNode(Folders[0], account, fileBrowserInstance);
                            // Tag and Text both hold the same marker string.
                            node.Tag = node.Text = "[doclist]";
                            // The root node cannot be dragged, so the whole list cannot be moved
                            // as one item.
                            node.CanDrag = false;
                            nodes.Nodes.Add(node);

                            AddFolderNodes(Folders[0].Folders, node, account, fileBrowserInstance);
                            onFoldersRetrieved(nodes);
                        });
                        // The node construction and the callback run wherever the file browser's
                        // InvokeAction sends them, not on this pool thread.
                        fileBrowserInstance.InvokeAction(updateAction);
                    }
                    catch (Exception ex)
                    {
                        MessageBoxHandler.ShowError("Failed to get google folders:{0}", ex.Message);
                        // A null argument tells the caller that no tree was built.
                        onFoldersRetrieved(null);
                    }
                    finally
                    {
                        // This runs after both the success and the failure path, so navigation is
                        // unlocked either way.
                        fileBrowserInstance.LockNavigation = false;
                    }
                }, null);
        }

        /// <summary>
        /// Nothing to set up for this provider; the method is intentionally empty.
        /// </summary>
        public void InitializeServiceNode(TreeNode node, SolvatraAccount account, ISolvaTraFileBrowser fileBrowserInstance)
        {
        }

        public SolvaTraDocumentListItem GetDocumentListItem(SolvaTraFileMetadata data, SolvaTraFolder folder, SolvatraAccount account)
        {
            // No provider-specific list item; the shared default is used.
            return SolvaTraDocumentListItem.GetDefault(data, folder, account);
        }
        #endregion ISolvaTraNodesProvider Members
    }
}
