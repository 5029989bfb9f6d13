using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Keeps the list of known Jive communities (GlobalCache.ServerUrls) that the login program
    /// offers: the machine's default server and the servers of the configured Jive accounts are
    /// added to the URLs already cached.
    /// </summary>
    public static class JiveCommunitiesImporter
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void UpdateServerUrlsInCache()
        {
            try
            {
                var globalCache = SolvaTraContext.Context.GlobalCache;
                var urls = new List<string>(globalCache.ServerUrls);

                Uri defaultServer = new DefaultServerInfo().Url;
                if (defaultServer != null)
                {
                    urls.Add(defaultServer.AbsoluteUri);
                }

                urls.AddRange(AccountsConfigManager.GetAccounts().OfType<JiveAccountSettings>()
                    .Where(account => account.ServerAddress != null)
                    .Select(account => account.ServerAddress.AbsoluteUri));

                string[] merged = urls.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                if (merged.Length != globalCache.ServerUrls.Length)
                {
                    globalCache.ServerUrls = merged;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to update the Jive communities in the cache", ex);
            }
        }
    }
}
