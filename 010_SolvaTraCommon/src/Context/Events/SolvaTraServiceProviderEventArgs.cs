/*
 * Two argument types, one for a provider added and one for a provider removed. Each holds a single
 * IJiveServiceProvider set once in its constructor, and each formats it as "Provider: " followed
 * by the provider's string form.
 */
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Context.Events
{
    public sealed class ServiceProviderAddedEventArgs : SolvaTraContextEventArgs
    {

        #region Constructor

        public ServiceProviderAddedEventArgs(IJiveServiceProvider provider)
            : base()
        {
            // The provider is checked with ArgChecker.AssertArgNotNull before it is stored; the
            // removal type below does the same.
            ArgChecker.AssertArgNotNull(provider, "provider");
            this.Provider = provider;
        }
        #endregion

        #region Properties

        public IJiveServiceProvider Provider
        {
            get;
            private set;
        }

        #endregion

        #region Overrides

        protected override string GetArgsString()
        {
            return "Provider: " + this.Provider;
        }

        #endregion
    }

    public sealed class ServiceProviderRemovedEventArgs : SolvaTraContextEventArgs
    {
        #region Properties

        public IJiveServiceProvider Provider
        {
            get;
            private set;
        }

        #endregion

        #region Constructor

        public ServiceProviderRemovedEventArgs(IJiveServiceProvider provider)
            : base()
        {
            ArgChecker.AssertArgNotNull(provider, "provider");
            this.Provider = provider;
        }
        #endregion

        #region Overrides

        protected override string GetArgsString()
        {
            return "Provider: " + this.Provider;
        }

        #endregion
    }
}
