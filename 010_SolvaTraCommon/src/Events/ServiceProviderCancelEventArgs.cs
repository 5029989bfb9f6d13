using System.ComponentModel;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Events
{
    /// <summary>
    /// Cancelable event arguments for service provider events
    /// </summary>
    public class ServiceProviderCancelEventArgs : CancelEventArgs
    {
        public ISolvaTraServiceProvider ServiceProvider { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serviceProvider">The services provider.</param>
        public ServiceProviderCancelEventArgs(ISolvaTraServiceProvider serviceProvider)
        {
            // The provider is checked before it is stored, so ServiceProvider is set only after
            // the check. Handlers set Cancel to stop the provider action.
            ArgChecker.AssertArgNotNull(serviceProvider, "ServiceProvider");

            ServiceProvider = serviceProvider;
        }
    }
}
