using SolvaTra.Common.Controls;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    /// <summary>
    /// The VelnoDor sign-in fields: user name and password (VelnoDorCredentialsValidator checks them).
    /// </summary>
    public class VelnoDorLoginControl : DefaultLoginControl
    {
        public VelnoDorLoginControl()
            : base("User name:")
        {
        }
    }
}
