/*
 * Identifies a notification by provider, item type and item id, plus an optional mail item entry
 * id. Prefix, RandomToken and UserId take no part in equality or hashing.
 */
using System;

namespace SolvaTra.Common.Objects
{
    public sealed class NotificationItem
    {
        public string Prefix { get; set; }
        public long RandomToken { get; set; }
        public long UserId { get; set; }
        public int ItemType { get; set; }
        public long ItemId { get; set; }
        public string ProviderUniqueId { get; set; }
        public string MailItemEntryId { get; set; }

        public override bool Equals(object obj)
        {
            if(obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var item = (NotificationItem)obj;

            // The left ProviderUniqueId must be non-null, or the call throws. The entry-id part
            // holds when both ids are null or when they are equal strings, compared ordinally.
            return ProviderUniqueId.Equals(item.ProviderUniqueId) && ItemId.Equals(item.ItemId) &&
                ItemType.Equals(item.ItemType) && ((this.MailItemEntryId == null && item.MailItemEntryId == null) ||
                                                   string.Equals(this.MailItemEntryId, item.MailItemEntryId));
        }

        public override int GetHashCode()
        {
            // Combines the three key fields with bitwise AND, so items that are equal get equal
            // hashes. MailItemEntryId is left out of the hash.
            return ProviderUniqueId.GetHashCode() & ItemId.GetHashCode() & ItemType.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}/{2}", ProviderUniqueId, ItemType, ItemId);
        }
    }
}
