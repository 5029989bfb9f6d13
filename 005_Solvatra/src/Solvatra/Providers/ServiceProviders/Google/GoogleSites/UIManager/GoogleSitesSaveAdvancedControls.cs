/*
 * Save-panel controls for Google Sites that offer no extra or advanced control and no advanced
 * save data, with a license check in front of the base validation.
 */
using SolvaTra.ServiceProviders.Common;
using SolvaTra.Common.Constants;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Controls.SaveAdvancedControls;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Log;
using SolvaTra.Common.Config;

using SolvaTra.Common.Licensing;
namespace Solvatra.Providers.ServiceProviders.Google.GoogleSites.UIManager
{
    public class GoogleSitesSaveAdvancedControls : SaveAdvancedControls
    {
        public override bool ValidateControls()
        {
            // Fails only when the provider requires a license to upload, licensing is not ignored
            // in config, and no Google Sites license is available for this account name; otherwise
            // base validation decides.
            if (ParentAccount.ServiceProvider.Capabilities.UploadWithLicenseOnly && !ConfigManager.IgnoreLicensing() && !LicensingManager.CheckIfLicenseAvailable(ParentAccount.AccountName, Const.LicenserGoogleSitesProdName))
            {
                return false;
            }

            return base.ValidateControls();
        }

        public override SaveAdvancedControl ExtraControl { get { return null; } }

        public override SaveAdvancedControl AdvancedControl { get { return null; } }

        public override object GetAdvancedSaveData()
        {
            return (null);
        }
    }
}
