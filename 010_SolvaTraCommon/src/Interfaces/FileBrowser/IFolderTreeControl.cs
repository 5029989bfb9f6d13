/*
 * Contract for a folder tree that Initialize builds from service providers.
 * OnFileContainerSelected hands out a Func<SolvaTraFileMetadata[]>, the same type that
 * IFileListControl.SetFilesAsync accepts, so a handler can pass it straight on.
 */
using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces.FileBrowser
{
    public interface IFolderTreeControl
    {
        event System.Action<SolvaTraFolder> OnSelectionChanged;
        event System.Action<System.Func<SolvaTraFileMetadata[]>> OnFileContainerSelected;
        event System.Action<SolvaTraFolder, bool> OnUploadEnabledFolderSelected;

        UserControl Control { get; }
        TreeNodeCollection Nodes { get; }
        SolvaTraFolder SelectedFolder { get; }

        void Initialize(ISolvaTraServiceProvider[] serviceProviders);
        void RefreshTree();
    }
}
