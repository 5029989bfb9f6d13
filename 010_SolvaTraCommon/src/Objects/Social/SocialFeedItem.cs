/*
 * One entry of a social feed: title, description, link, time, type, provider name, and icon tag,
 * icon URI and photo URI.
 */
using System;
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects.Social
{
    public class SocialFeedItem
    {
        public string IconCssTag { get; set; }
        public Uri IconUri { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Uri Link { get; set; }
        public DateTime Time { get; set; }
        public SocialDataTypes Type { get; set; }
        public string ProviderName { get; set; }
        public Uri PhotoUri { get; set; }
    }
}
