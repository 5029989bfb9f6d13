/*
 * Adds search to the file list. StartSearchResultPopulation returns a token that is passed to each
 * AddSearchResults call and then to EndSearchResultPopulation, which ties every batch to one
 * search session.
 */
using SolvaTra.Common.Events;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces.FileBrowser
{
    public interface IFileListWithSearchControl : IFileListControl
    {
        event System.EventHandler<CancelEventArgs> BeforeSearch;
        event System.Action<string> OnSearchPressed;

        object StartSearchResultPopulation();
        void AddSearchResults(SolvaTraFileMetadata[] searchResults, object searchSessionToken);
        void EndSearchResultPopulation(object searchSessionToken);
    }
}
