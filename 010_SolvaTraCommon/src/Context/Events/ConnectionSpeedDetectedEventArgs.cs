/*
 * Holds an immutable result of a connection check: the service URL and whether it was slow or
 * offline, set once in the constructor through private setters.
 */
namespace SolvaTra.Common.Context.Events
{
    public sealed class ConnectionSpeedDetectedEventArgs : SolvaTraContextEventArgs
    {
        public ConnectionSpeedDetectedEventArgs(bool isSlow, bool isOffline, string serviceProviderUrl)
        {
            this.IsSlow = isSlow;
            this.IsOffline = isOffline;
            this.ServiceProviderUrl = serviceProviderUrl;
        }

        public string ServiceProviderUrl
        {
            get;
            private set;
        }

        public bool IsSlow
        {
            get; 
            private set;
        }

        public bool IsOffline
        {
            get;
            private set;
        }

        protected override string GetArgsString()
        {
            // Example: "Provider: <url>, Slow: True, Offline: False".
            return string.Format("Provider: {0}, Slow: {1}, Offline: {2}", this.ServiceProviderUrl, this.IsSlow, this.IsOffline);
        }
    }
}
