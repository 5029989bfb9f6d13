/*
 * Pairs a WebException with the URI that was requested. Both stay settable, and there is no
 * GetArgsString override.
 */
using System;

namespace SolvaTra.Common.Context.Events
{
    public class WebErrorEventArgs : SolvaTraContextEventArgs
    {
        public WebErrorEventArgs(System.Net.WebException webError, Uri requestUri)
        {
            this.WebError = webError;
            this.RequestUri = requestUri;
        }

        public System.Net.WebException WebError
        {
            get;
            set;
        }

        public Uri RequestUri
        {
            get;
            set;
        }
    }
}
