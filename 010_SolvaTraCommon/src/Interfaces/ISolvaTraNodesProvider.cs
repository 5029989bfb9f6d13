using System;
using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Builds a provider's nodes in the file browser tree. GetDocumentListItem is declared in the
    /// other part of this interface, beside the list item type (013 FileBrowser/Base).
    /// </summary>
    public partial interface ISolvaTraNodesProvider
    {
        void InitializeServiceNode(TreeNode serviceNode, SolvatraAccount account, ISolvaTraFileBrowser fileBrowser);

        /// <summary>
        /// Loads the folder nodes off the UI thread; the callback gets the root node, or null on failure.
        /// </summary>
        void GetFolderNodesAsync(SolvatraAccount account, ISolvaTraFileBrowser fileBrowser, Action<TreeNode> onFoldersRetrieved);
    }
}
