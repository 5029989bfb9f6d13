/*
 * A search hit for an email that can stand for a whole conversation, with a link to its parent
 * item and a list of the thread's items.
 */
using System.Collections.Generic;
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects.SearchResults
{
    public class EmailResultItem : IndexingResultItem
    {
        public EmailResultItem Parent { get; set; }

        public List<EmailResultItem> ConversationItems { get; set; }

        public int ConversationItemsCount
        {
            // A null list counts as 1, the message alone, while an empty list gives 0.
            get { return ConversationItems == null ? 1 : ConversationItems.Count; }
        }

        public string SenderName { get; set; }

        public string SenderEmail { get; set; }

        public override int TotalItemsCount
        {
            // Reports the conversation size instead of the base value of 1.
            get { return ConversationItemsCount; }
        }

        public string PstScope { get; set; }

        public string Snippet { get; set; }

        public bool HasAttachments { get; set; }
    }
}
