namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The UI pieces a provider supplies (reached through ISolvaTraServiceProvider.UIManager).
    /// </summary>
    public interface IProviderUIManager
    {
        IPopupNotifier GetPopupNotifier();
        ISolvaTraNodesProvider GetNodesProvider();

        /// <summary>
        /// Extra file-list columns for the folder (null: the account root); never null.
        /// </summary>
        SolvaTraFileBrowserColumn[] GetFileListExtraColumns(SolvaTra.Common.Objects.SolvaTraFolder folder);

        /// <summary>The panel of the collaborate dialog for the file; null where the provider has none.</summary>
        SolvaTra.Common.Controls.CollaboratorsControl GetCollaboratorsControl(SolvaTra.Common.Objects.SolvaTraFileMetadata fileMetadata);

        /// <summary>False when the account may not open the file (the open dialog opens nothing).</summary>
        bool ValidateOpenFile(SolvaTra.Common.Objects.SolvaTraFileMetadata fileMetadata, SolvaTra.Common.Objects.SolvatraAccount account);

        /// <summary>False when the file may not be co-authored (preview, merge or overwrite with a newer version).</summary>
        bool ValidateCoAuthoring(SolvaTra.Common.Objects.SolvaTraFileMetadata fileMetadata);

        /// <summary>The comments pane of the file; null where the provider has none.</summary>
        SolvaTra.UI.Comments.AbstractCommentsControl GetCommentsControl(SolvaTra.Common.Objects.SolvaTraFileMetadata fileMetadata);

        /// <summary>The account's extras in the save dialog (null: none).</summary>
        SolvaTra.Common.Controls.SaveAdvancedControls.SaveAdvancedControls GetSaveAdvancedControls();
    }
}
