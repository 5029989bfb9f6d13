using System.Collections.Generic;
using System.Windows.Forms;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Added to enable quicker tree search
    /// </summary>
    public interface ISolvaTraFilterableNodeProvider
    {
        /// <summary>
        /// Implements the ability the create a quick searched through an original treeNode collection
        /// </summary>
        /// <param name="nodeCollection">TreeNodes to search</param>
        /// <param name="searchTerm">search string</param>
        /// <returns>List of tree nodes that match the search string</returns>
        List<TreeNode> FilterNavigationTree(TreeNodeCollection nodeCollection, string searchTerm);
    }
}
