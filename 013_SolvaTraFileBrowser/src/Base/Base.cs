/*
 * Declares the callback signatures for folder retrieval into a tree node, an Enter press, account
 * selection, save-control enabling and folder selection.
 */
namespace SolvaTra.FileBrowser.Base {
    using System;
    using System.Windows.Forms;
    
    public delegate void FoldersRetreivedEvenHandler(TreeNode node);

    public delegate void EnterClicked();

    public delegate void OnAccountSelectionEventHandler(System.Object sender, OnAccountSelectionEventArgs e);

    /// <summary>
    /// The bool argument carries whether save controls are enabled.
    /// </summary>
    public delegate void SetSaveControlStates(bool enable);

    public delegate void EnableSaveBox();

    public delegate void FolderSelected(SolvaTraNode node);
}
