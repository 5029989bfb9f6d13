using System.Linq;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using Solvatra.Providers.ServiceProviders.VelnoDor.ServiceProvider;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    /// <summary>Folder administration rights of the signed-in VelnoDor user.</summary>
    internal static class VelnoDorAdminHelper
    {
        /// <summary>
        /// Whether the user administers folders; with open, the user's page (members and
        /// notification settings) is opened on the VelnoDor site.
        /// </summary>
        public static bool OpenUserIfAdmin(string userId, bool open)
        {
            if (open)
            {
                ServiceProviderFactory.GetAllProviderInstances().OfType<VelnoDorServiceProvider>().First(p => p.CurrentUserId == userId).OpenSubscriberNotificationSettings(userId, true);
            }
            return CachingManager.Instance.UserIsAdmin(userId, open);
        }
    }

    /// <summary>Premium (licensed) VelnoDor users get subscribers, comments and co-authoring.</summary>
    internal static class LicenseValidator
    {
        public static bool IsPremiumUser(string userId, bool showMessages)
        {
            return VelnoDorHelper.CheckLicense(userId, showMessages);
        }
    }
}
