using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// A nodes provider whose folder tree can be searched by name: the file browser's filter box
    /// adds the returned node (tagged with the given tag) to the tree.
    /// </summary>
    public interface ISolvaTraSearchableNodeProvider
    {
        TreeNode SearchNavigationTree(SolvatraAccount account, string searchTerm, ISolvaTraFileBrowser fileBrowser, string tag);
    }
}
