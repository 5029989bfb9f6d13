/*
 * A search hit keyed by provider id, item type and item id, with an image tag and an instance
 * name.
 */
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects.SearchResults
{
    public class JiveSearchResultItem : SearchResultItem
    {
        public string ImageTag { get; set; }

        public string InstanceName { get; set; }

        public string ProviderUniqueId { get; set; }

        public int ItemId { get; set; }

        public int ItemType { get; set; }
    }
}
