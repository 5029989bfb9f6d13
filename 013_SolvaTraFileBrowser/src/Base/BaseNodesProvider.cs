using SolvaTra.Common.Objects;
using System.Windows.Forms;
using SolvaTra.FileBrowser.Controls;

namespace SolvaTra.FileBrowser.Base
{
    /// <summary>
    /// This delegate can be used to get calls back when the directory tree has changed, and should be
    /// refershed.
    /// </summary>
    public delegate void OnTreeRefreshRequired(TreeNode treeNode);
    
    /// <summary>
    /// Base for components that load an account's folders into a file browser; GetNodes does the
    /// work, and FoldersRetreived announces each node whose folders arrived.
    /// </summary>
    public abstract class BaseNodesProvider
    {
        public delegate void OnFoldersRetreived(TreeNode node);
        public abstract event OnFoldersRetreived FoldersRetreived;
        public abstract void GetNodes(SolvatraAccount account, SolvaTraFileBrowser fileBrowserInstance);
    }
}
