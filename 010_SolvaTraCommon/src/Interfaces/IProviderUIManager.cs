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
    }
}
