/*
 * Supplies the two panes of the docs save dialog and collects their values into one
 * GoogleDocsAdvancedSaveData. Each pane is created on first access and then reused. Because of
 * this, GetAdvancedSaveData reads the same instances the dialog showed, as long as the dialog got
 * them through these properties.
 */
using GoogleDocsServiceProvider;
using SolvaTra.Common.Licensing;
using Solvatra.Providers.ServiceProviders.Google.GoogleDocs.Account;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Controls.SaveAdvancedControls;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace Solvatra.Providers.ServiceProviders.Google.GoogleDocs.UIManager
{
    public class GoogleDocsSaveAdvancedControls : SaveAdvancedControls
    {
        #region Implementation

        #region Data

        /// <summary>
        /// Passed to the extra pane, which reads the premier-account flag from it. The constructor
        /// rejects null.
        /// </summary>
        private readonly GoogleDocsAccountSettings _accountSettings;
        private GoogleDocsSaveExtraControl _googleDocsSaveExtraControl;
        private GoogleDocsSaveAdvanceControl _googleDocsSaveAdvanceControl;

        #endregion Data
        #endregion Implementation

        public GoogleDocsSaveAdvancedControls(GoogleDocsAccountSettings accountSettings)
        {
            ArgChecker.AssertArgNotNull(accountSettings, "accountSettings");
            _accountSettings = accountSettings;
        }

        public override SaveAdvancedControl ExtraControl
        {
            // Created on first access and cached, so repeated reads return the same pane.
            get { return _googleDocsSaveExtraControl ?? (_googleDocsSaveExtraControl = new GoogleDocsSaveExtraControl(_accountSettings)); }
        }

        #region SaveAdvancedControlsOverrides

        public override SaveAdvancedControl AdvancedControl
        {
            get { return _googleDocsSaveAdvanceControl ?? (_googleDocsSaveAdvanceControl = new GoogleDocsSaveAdvanceControl()); }
        }

        public override object GetAdvancedSaveData()
        {
            // The casts hold because the two properties only ever return these concrete types.
            // Reading either property here creates that pane if the dialog never asked for it.
            return new GoogleDocsAdvancedSaveData
                       {
                           Collaborators = ((GoogleDocsSaveAdvanceControl)AdvancedControl).SelectedCollaborators,
                           ConvertDocument = ((GoogleDocsSaveExtraControl)ExtraControl).ConvertDocument
                       };
        }

        #endregion SaveAdvancedControlsOverrides

    }
}
