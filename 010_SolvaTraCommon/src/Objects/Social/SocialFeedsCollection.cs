/*
 * The feed items of one social profile, together with the time they were fetched. All three
 * properties are set only by the constructors.
 */
using System;

namespace SolvaTra.Common.Objects.Social
{
    public sealed class SocialFeedsCollection
    {
        /// <summary>
        /// When no fetch time is given, DateTime.UtcNow at construction is used, so the time is in
        /// UTC.
        /// </summary>
        public SocialFeedsCollection(SocialProfileId profileId, SocialFeedItem[] feeds) : this(profileId, feeds, DateTime.UtcNow) 
        {

        }

        public SocialFeedsCollection(SocialProfileId profileId, SocialFeedItem[] feeds, DateTime fetchTime)
        {
            FetchTime = fetchTime;
            // The array reference is stored, so changes the caller makes to the array afterwards
            // show through Feeds.
            Feeds = feeds;
            ProfileId = profileId;
        }

        public SocialFeedItem[] Feeds
        {
            get; 
            private set;
        }

        public SocialProfileId ProfileId
        {
            get;
            private set;
        }

        public DateTime FetchTime
        {
            get; 
            private set;
        }
    }
}
