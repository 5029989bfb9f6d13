/*
 * The base for search hits: title, description, link, author mail, time, type and a free data
 * string.
 */
using System;
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects.SearchResults
{
    public class SearchResultItem 
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string Link { get; set; }

        public string AuthorMail { get; set; }

        public DateTime Time { get; set; }

        public SocialDataTypes Type { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// Counts one item by default. EmailResultItem overrides this with its conversation size.
        /// </summary>
        public virtual int TotalItemsCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Formats as, for example, 'Type: Email, Title: Weekly report'.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Type: {0}, Title: {1}", this.Type, this.Title);
        }
    }
}
