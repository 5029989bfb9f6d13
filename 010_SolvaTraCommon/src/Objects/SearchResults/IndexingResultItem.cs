/*
 * A search hit from an index, adding the item's entry id to the common fields.
 */
namespace SolvaTra.Common.Objects.SearchResults
{
    public class IndexingResultItem : SearchResultItem, ISearchResultItem
    {
        public string EntryId { get; set; }
    }
}
