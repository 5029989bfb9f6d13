/*
 * Contract for a WinForms list of file metadata, exposed through Control. It is filled from a
 * folder, a given array, or a delegate passed to SetFilesAsync, and it raises events on selection,
 * double-click and list changes.
 */
using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces.FileBrowser
{
    public interface IFileListControl
    {
        event System.Action OnFileSelectionChanged;
        event System.Action<SolvaTraFileMetadata> OnFileDoubleClicked;
        event System.Action OnFilesListChanged;

        UserControl Control { get; }
        bool MultiSelect { get; set; }
        SolvaTraFileMetadata[] SelectedFiles { get; }
        SolvaTraFileMetadata[] ShownFiles { get; }

        void InitializeByFolder(SolvaTraFolder folder);
        void SetFiles(SolvaTraFileMetadata[] files);
        void SetFilesAsync(System.Func<SolvaTraFileMetadata[]> getFilesFunc);
        void ClearFiles();
    }
}
