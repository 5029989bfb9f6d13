using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.ServiceProvider
{
    /// <summary>
    /// Remembers per user whether they may administer folders: the company's own (internal)
    /// users may, invited outside users may not. Asked of the server once, or again on refresh.
    /// </summary>
    public class CachingManager
    {
        public static readonly CachingManager Instance = new CachingManager();
        private readonly Dictionary<string, bool> isAdmin = new Dictionary<string, bool>();

        public bool UserIsAdmin(string userId, bool refresh)
        {
            lock (isAdmin)
            {
                if (refresh || !isAdmin.ContainsKey(userId))
                {
                    var provider = ServiceProviderFactory.GetAllProviderInstances().OfType<VelnoDorServiceProvider>().First(p => p.CurrentUserId == userId);
                    isAdmin[userId] = ((VelnoDorContact)provider.GetUserDetails(userId)).IsInternal;
                }
                return isAdmin[userId];
            }
        }
    }
}
