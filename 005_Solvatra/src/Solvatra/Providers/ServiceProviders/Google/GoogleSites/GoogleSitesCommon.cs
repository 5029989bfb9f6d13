/*
 * Exposes one shared constant string, "GoogleSites", for other code.
 */
namespace Solvatra.Providers.ServiceProviders.Google.GoogleSites
{
    public static class GoogleSitesCommon
    {
        /// <summary>
        /// As a const, its value is compiled into each caller.
        /// </summary>
        public const string ProviderName = "GoogleSites";
    }
}
