/*
 * Docs-specific UI manager. It supplies the collaborator list, the save-dialog panes and the
 * folder-tree provider, and adds a license check before an unconverted file is opened. Everything
 * else comes from DefaultProviderUIManager.
 */
using Solvatra.Providers.ServiceProviders.Google.GoogleDocs.Account;
using SolvaTra.Common.Config;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Controls.SaveAdvancedControls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Contacts.Controls;
using SolvaTra.Common.Licensing;
using GoogleDocsNodes;

namespace Solvatra.Providers.ServiceProviders.Google.GoogleDocs.UIManager
{
    public class GoogleDocsUIManager : SolvaTra.ServiceProviders.DefaultProviderUIManager
    {
        #region Implementation

        #region Data

        /// <summary>
        /// Handed to each save-controls object this class creates. It is not null-checked here, but
        /// GoogleDocsSaveAdvancedControls rejects null.
        /// </summary>
        private readonly GoogleDocsAccountSettings _accountSettings;

        #endregion Data
        #endregion Implementation

        public GoogleDocsUIManager(ISolvaTraServiceProvider parent, GoogleDocsAccountSettings accountSettings)
            : base(parent)
        {
            _accountSettings = accountSettings;
        }

        public override bool ValidateOpenFile(SolvaTraFileMetadata fileMetadata, SolvatraAccount account)
        {
            ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");
            ArgChecker.AssertArgNotNull(account, "account");

            // Converted files open without a license check. An unconverted file needs an "Open
            // Document" license for the account unless licensing is ignored, and failing that
            // returns false before the base validation runs.
            if (!fileMetadata.IsConverted && !ConfigManager.IgnoreLicensing() && !LicensingManager.CheckIfLicenseAvailable(account.AccountName,"Open Document"))
            {
                return false;
            }

            return base.ValidateOpenFile(fileMetadata, account);
        }

        public override bool ValidateCoAuthoring(SolvaTraFileMetadata fileMetadata)
        {
            ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");
            // The only change from the base is the null check on fileMetadata.
            return base.ValidateCoAuthoring(fileMetadata);
        }

        public override CollaboratorsControl GetCollaboratorsControl(SolvaTraFileMetadata fileMetadata)
        {
            // A fresh list is returned on every call; fileMetadata is not used.
            return new CollaboratorsList();
        }

        public override SaveAdvancedControls GetSaveAdvancedControls()
        {
            return new GoogleDocsSaveAdvancedControls(_accountSettings);
        }

        public override ISolvaTraNodesProvider GetNodesProvider()
        {
            // A new provider is returned each time. It keeps no state of its own, so separate
            // instances act the same.
            return new GoogleDocsNodesProvider();
        }
    }
}
