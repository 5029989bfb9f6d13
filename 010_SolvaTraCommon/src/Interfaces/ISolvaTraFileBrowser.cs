using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The file browser control as the node providers see it: its folders tree and file list.
    /// </summary>
    public interface ISolvaTraFileBrowser
    {
        bool LockNavigation { get; set; }
        TreeView NavigationTree { get; }
        void InvokeAction(Action uiAction);
        void AddImageToNavigationTree(string imageKey, Image image);
        void DeleteSelectedFolder();
        void ClearFilesList();
        void NodeSelected(TreeNode node);
    }
}
