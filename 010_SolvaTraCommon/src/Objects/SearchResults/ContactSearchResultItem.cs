/*
 * A search hit for a contact, adding an avatar, phone, names, emails, company details and an
 * entity id to the common result fields.
 */
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects.SearchResults
{ 
    public class ContactSearchResultItem : SearchResultItem
    {
        public string AvatarUrl { get; set; }

        public string PhoneNumber { get; set; }

        public string ContactName { get; set; }

        public string[] ContactEmails { get; set; }

        public string[] ContactNames { get; set; }

        public int ContactEmailsCount
        {
            // A null email array counts as zero, so a count can be shown without a null check.
            get { return ContactEmails == null ? 0 : ContactEmails.Length; }
        }

        public string Company { get; set; }

        public string CompanyTitle { get; set; }

        public long EntityId { get; set; }
    }
}
