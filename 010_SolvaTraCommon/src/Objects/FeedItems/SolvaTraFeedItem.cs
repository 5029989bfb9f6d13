using System;

namespace SolvaTra.Common.Objects.FeedItems
{
    /// <summary>
    /// One item of a social feed, with the name of the provider it came from.
    /// </summary>
    [Serializable]
    public class SolvaTraFeedItem
    {
        public string ProviderName { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }
        public string Link { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.ProviderName, this.Title);
        }
    }
}
