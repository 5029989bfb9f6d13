/*
 * A search hit for a task, adding its string id, network, project, creator and numeric status to
 * the common fields.
 */
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects.SearchResults
{
    public class ProducteevTaskSearchResultItem : SearchResultItem
    {
        public string Id { get; set; }

        public string NetworkName { get; set; }

        public string NetworkId { get; set; }

        public string Project { get; set; }

        public string Creator { get; set; }

        public int Status { get; set; }
    }
}
