/*
 * Carries the request time in milliseconds, an optional length that defaults to 0 and an optional
 * URI that defaults to null. All are settable after construction.
 */
using System;

namespace SolvaTra.Common.Context.Events
{
    public class RequestTimeEventArgs : SolvaTraContextEventArgs
    {
        public long RequestTimeMilli
        {
            get;
            set;
        }

        public Int64 Length
        {
            get;
            set;
        }

        public Uri RequestUri
        {
            get;
            set;
        }

        public RequestTimeEventArgs(long requestTime, Int64 length = 0L, Uri requestUri = null)
        {
            this.RequestTimeMilli = requestTime;
            this.Length = length;
            this.RequestUri = requestUri;
        }
    }
}
