/*
 * Event data for a click on an action of a feed item. The constructor checks both arguments with
 * ArgChecker before storing them. The private setters let only the constructor assign the item and
 * the action, so handlers can read the pair but not change it.
 */
using System.Runtime.CompilerServices;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects.FeedItems;
using SolvaTra.Common.Utilities;

namespace SolvaTra.AddinCommon.Context.Events
{
    public class FeedItemActionClickEventArgs : SolvaTraContextEventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FeedItemActionClickEventArgs(SolvaTraFeedItem feedItem, string action)
        {
            ArgChecker.AssertArgNotNull(feedItem, "feedItem");
            ArgChecker.AssertArgNotNull(action, "action");
            FeedItem = feedItem;
            Action = action;
        }

        private SolvaTraFeedItem _feedItem;

        public SolvaTraFeedItem FeedItem
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _feedItem; }
            // Private, so only the constructor assigns it, after the argument check.
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _feedItem = value; }
        }

        private string _action;

        public string Action
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _action; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _action = value; }
        }
    }
}
