using System;
using System.Collections.Generic;

namespace SolvaTra.Common.Rss
{
    /// <summary>
    /// The items of an RSS feed, in feed order.
    /// </summary>
    [Serializable]
    public class RssItems : List<RssItem>
    {
    }

    /// <summary>
    /// The error an RSS reader met while reading a feed.
    /// </summary>
    public class RssReaderErrorEventArgs : EventArgs
    {
        public RssReaderErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public string Message
        {
            get { return Exception == null ? null : Exception.Message; }
        }
    }
}
