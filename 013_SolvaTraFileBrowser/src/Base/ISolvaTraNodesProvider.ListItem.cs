using SolvaTra.Common.Objects;
using SolvaTra.FileBrowser.Base;

namespace SolvaTra.Common.Interfaces
{
    // Part of the node provider contract (010 Interfaces/ISolvaTraNodesProvider.cs) that needs the
    // file browser's own list item type.
    public partial interface ISolvaTraNodesProvider
    {
        SolvaTraDocumentListItem GetDocumentListItem(SolvaTraFileMetadata file, SolvaTraFolder folder, SolvatraAccount account);
    }
}
