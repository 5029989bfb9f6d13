using System;
using System.Collections.Generic;

namespace SolvaTra.Common.Rss
{
    /// <summary>
    /// Rss Feed containing Rss items
    /// </summary>
    [Serializable]
    public struct RssFeed
    {
        #region Public Members

        /// <summary>
        /// Title of the rss feed.
        /// </summary>
        public string Title;
        /// <summary>
        /// Description of the feed.
        /// </summary>
        public string Description;
        /// <summary>
        /// The link to the rss feed.
        /// </summary>
        public string Link;
        /// <summary>
        /// Language that the rss feed is written in.
        /// </summary>
        public string Language;
        /// <summary>
        /// Copyright information about the feed.
        /// </summary>
        public string Copyright;
        /// <summary>
        /// People can email the maintainer of the rss feed here.
        /// </summary>
        public string Webmaster;
        /// <summary>
        /// Date the the rss feed was published.
        /// </summary>
        public string PubDate;
        /// <summary>
        /// Date the feed was last updated.
        /// </summary>
        public string LastBuildDate;
        /// <summary>
        /// The category the rss feed is associated with.
        /// </summary>
        public string Category;
        /// <summary>
        /// String that identifies the program that generated the rss feed.
        /// </summary>
        public string Generator;
        /// <summary>
        /// Time to live property.<br />
        /// 
        /// How long in minutes that the feed is cached for. 
        /// </summary>
        public string Ttl;
        /// <summary>
        /// Used by some web sites to show ratings information
        /// </summary>
        public string Rating;
        /// <summary>
        /// Used by clients to limit how often the host is checked. Non-standard, but used
        /// by certain feed readers.
        /// </summary>
        public string Skiphours;
        /// <summary>
        /// Same as above.
        /// </summary>
        public string Skipdays;
        /// <summary>
        /// Email address that people can contact for editorial questions about the feed.
        /// </summary>
        public string ManagingEditor;
        /// <summary>
        /// Items in the feed, <see cref="RssItem" />.
        /// </summary>
        public RssItems Items;
        /// <summary>
        /// This field is used if there has been an error when parsing the RssDocument
        /// and will contain an error message. Otherwise it is empty.
        /// </summary>
        public string ErrorMessage;
        #endregion
    }

    /// <summary>
    /// Item information contained in the RssFeed.
    /// </summary>
    [Serializable]
    public struct RssItem
    {
        /// <summary>
        /// All of the properties of the RssItem represented as key / value pairs.
        /// </summary>
        public Dictionary<string, string> Properties;

        /// <summary>
        /// Title of the item.
        /// </summary>
        public string Title;

        /// <summary>
        /// Description of the item.
        /// </summary>
        public string Description;

        /// <summary>
        /// Link to the item in standard url format.
        /// </summary>
		public string Link;

        /// <summary>
        /// Author of this item.
        /// </summary>
        public string Author;

        /// <summary>
        /// URL to comments about the post.
        /// </summary>
        public string Comments;

        /// <summary>
        /// When the item was published.
        /// </summary>
        public string Pubdate;

        /// <summary>
        /// "Global unique ID" The unique ID for the particular rss item. This is
        /// provided by the rss document.
        /// </summary>
        public string Guid;
    }
}
