/*
 * Feeds found for an explorer's request, with the request's Guid kept as OriginalGuid and compared
 * in IsCurrentOperation, as in GetSocialDataFinishedEventArgs.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Objects.Social;

namespace SolvaTra.Common.Context.Events
{
    public class SocialFeedsFoundEventArgs : SolvaTraContextEventArgs
    {
        public Guid OriginalGuid
        {
            get;
            private set;
        }

        public List<SocialFeedItem> Feeds
        {
            get;
            private set;
        }

        public SocialFeedsFoundEventArgs(IntPtr explorerHandle, Guid guid, List<SocialFeedItem> feeds)
        {
            this.SenderExplorerId = explorerHandle;
            this.OriginalGuid = guid;
            this.Feeds = feeds;
        }

        public bool IsCurrentOperation()
        {
            return SolvaTraContext.Context.GetContactChangeGuid(this.SenderExplorerId) == this.OriginalGuid;
        }

        protected override string GetArgsString()
        {
            return string.Format("OrgGuid: {0}, Feeds: {1}", this.OriginalGuid, this.Feeds != null ? this.Feeds.Count : 0);
        }
    }
}
