/*
 * Describes a person as one social provider sees him, with his feed items and the times his
 * contact data and feeds were last updated. An instance without a SocialId marks a lookup that
 * found nobody.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SolvaTra.Common.Objects.FeedItems;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// What a social provider knows of a person; kept binary-serialised in the social cache.
    /// </summary>
    [Serializable]
    public class SolvaTraSocialContact
    {
        public SolvaTraSocialContact()
        {
            // FeedItems is not set here and stays null unless the provider fills it or GetEmpty
            // creates the instance.
            AdditionalProperties = new Dictionary<string, string>();
        }

        public string ProviderName { get; set; }
        public string SocialId { get; set; }
        public string SocialUserName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Title { get; set; }
        public string Company { get; set; }
        public string PhoneNumber { get; set; }
        public Image Avatar { get; set; }
        public bool IsActiveConnection { get; set; }
        public Dictionary<string, string> AdditionalProperties { get; set; }
        public SolvaTraFeedItem[] FeedItems { get; set; }
        public DateTime LastContactUpdateTime { get; set; }
        public DateTime LastFeedsUpdateTime { get; set; }

        /// <summary>
        /// The contact a provider gives when it found nobody.
        /// </summary>
        public bool IsEmpty
        {
            // Only SocialId decides this, so a contact with a name and an e-mail address but no
            // SocialId still counts as empty.
            get { return string.IsNullOrEmpty(SocialId); }
        }

        public static SolvaTraSocialContact GetEmpty(string providerName)
        {
            // Leaves SocialId unset, so IsEmpty is true. It gives an empty feed array so that
            // readers can iterate it without a null check.
            return new SolvaTraSocialContact { ProviderName = providerName, FeedItems = new SolvaTraFeedItem[0] };
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} ({2})", ProviderName, DisplayName, SocialId);
        }
    }
}
