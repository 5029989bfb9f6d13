using SolvaTra.Common.Controls;
using SolvaTra.Resources;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    /// <summary>
    /// The VelnoDor sign-in fields: user name and password (VelnoDorCredentialsValidator checks them).
    /// </summary>
    public class VelnoDorLoginControl : DefaultLoginControl
    {
        public VelnoDorLoginControl()
            : base(GalriTo.Instance.GetStringResource("ProxySettings_ProxySettings_User"))
        {
        }
    }
}
