/*
 * Adapts the default provider UI manager for Google Sites by supplying its own save-advanced
 * controls and nodes provider. It also adds a license check before opening files for accounts
 * whose service provider is a GoogleSitesServiceProvider, then defers to the base checks.
 */
using SolvaTra.Common.Controls;
using SolvaTra.Common.Controls.SaveAdvancedControls;
using SolvaTra.Common.Interfaces;
using SolvaTra.ServiceProviders;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Licensing;
using SolvaTra.Common.Config;
using GoogleSitesProviders;

namespace Solvatra.Providers.ServiceProviders.Google.GoogleSites.UIManager
{
    public class GoogleSitesUIManager:DefaultProviderUIManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GoogleSitesUIManager(ISolvaTraServiceProvider parent) : base(parent) { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override SaveAdvancedControls GetSaveAdvancedControls()
        {
            return new GoogleSitesSaveAdvancedControls();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateOpenFile(SolvaTraFileMetadata fileMetadata, SolvatraAccount account)
        {
            ArgChecker.AssertArgNotNull(account, "account");
            if (account.ServiceProvider is GoogleSitesServiceProvider)
            {
                // The license check is skipped when configuration says to ignore licensing.
                // Otherwise, a missing Google Sites license for this account name refuses the open
                // without running the base checks.
                if (!ConfigManager.IgnoreLicensing() && 
                    !LicensingManager.CheckIfLicenseAvailable(account.AccountName, Products.GoogleSites))
                {
                    return false;
                }
            }
            // Accounts of other providers, and licensed Google Sites accounts, still go through
            // the base validation.
            return base.ValidateOpenFile(fileMetadata, account);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateCoAuthoring(SolvaTraFileMetadata fileMetadata)
        {
            // Null metadata is rejected here before the base class sees it.
            ArgChecker.AssertArgNotNull(fileMetadata, "fileMeta");
            return base.ValidateCoAuthoring(fileMetadata);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override SolvaTra.Common.Interfaces.ISolvaTraNodesProvider GetNodesProvider()
        {
            return new GoogleSitesNodesProvider();
        }
    }
}
