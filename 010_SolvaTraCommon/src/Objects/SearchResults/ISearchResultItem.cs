namespace SolvaTra.Common.Objects.SearchResults
{
    /// <summary>
    /// Marks a search hit that can be listed in the search results.
    /// </summary>
    public interface ISearchResultItem
    {
        string Title { get; set; }
        string Link { get; set; }
    }
}
