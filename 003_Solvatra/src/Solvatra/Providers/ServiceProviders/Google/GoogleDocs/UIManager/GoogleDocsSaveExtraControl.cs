/*
 * Extra save-dialog pane with one checkbox; when checked, it asks that uploaded documents not be
 * converted. Only accounts flagged as premier in the account settings can keep it checked. For
 * other accounts the change handler unchecks it again, so ConvertDocument stays true. The checkbox
 * state is mirrored into the ConvertDocOnUpload config setting. ValidateControl requires an "Edit
 * Document" license whenever conversion is off, unless licensing is ignored. Initialize must run
 * before ValidateControl, because the account name checked there comes from it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Licensing;
using Solvatra.Providers.ServiceProviders.Google.GoogleDocs.Account;
using SolvaTra.Common.Config;
using SolvaTra.Common.Controls.SaveAdvancedControls;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace Solvatra.Providers.ServiceProviders.Google.GoogleDocs.UIManager
{
    /// <summary>
    /// SaveAdvandce Control for google Docs
    /// </summary>
    public class GoogleDocsSaveExtraControl : SaveAdvancedControl
    {
        private const string GoogleSitesUrl = "http://sites.google.com";

        /// <summary>
        /// A null IsGoogleAppsPremierAccount counts as not premier.
        /// </summary>
        private readonly bool _isGooglePremierAccount;
        private SolvatraAccount _currentAccount;

        /// <summary>
        /// Convert Document during Upload
        /// </summary>
        public bool ConvertDocument
        {
            // A non-premier account always converts, whatever the box shows. For a premier
            // account, checked gives false and unchecked gives true.
            get { return !_isGooglePremierAccount || (!_convertDocCheckbox.Checked); }
        }

        public GoogleDocsSaveExtraControl(GoogleDocsAccountSettings accountSettings)
        {
            InitializeComponent();
            _isGooglePremierAccount = accountSettings.IsGoogleAppsPremierAccount.HasValue &&
                                      accountSettings.IsGoogleAppsPremierAccount.Value;
            if (_isGooglePremierAccount)
            {
                // Setting Checked here fires the change handler. The account is premier, so the
                // handler takes its first branch, finds the value equals the stored setting, and
                // writes nothing.
                _convertDocCheckbox.Checked = ConfigManager.IsSettingTrue(ConfigManager.SettingName.ConvertDocOnUpload);
            }
        }

        /// <summary>
        /// Initialize the control
        /// </summary>
        /// <param name="accounts">Reference to account</param>
        /// <param name="currentAccount">Reference to current account</param>
        /// <param name="currentFolder">Reference to current folder</param>
        /// <param name="currentFile">Reference to current file</param>
        public override void Initialize(Accounts accounts, SolvatraAccount currentAccount, SolvaTraFolder currentFolder, SolvaTraFileMetadata currentFile)
        {
            ArgChecker.AssertArgNotNull(currentAccount, "currentAccount");
            _currentAccount = currentAccount;
        }

        public override bool ValidateControl()
        {
            // The license is checked only when conversion is off; short-circuiting skips the
            // licensing calls otherwise.
            if (!ConvertDocument && !ConfigManager.IgnoreLicensing() && !LicensingManager.CheckIfLicenseAvailable(_currentAccount.AccountName, "Edit Document"))
            {
                return false;
            }

            return true;
        }

        private void _convertDocCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // Premier accounts, and unchecking by any account, only store the new state. The
            // setting is written only when it differs, as bool.ToString text.
            if (_isGooglePremierAccount || !_convertDocCheckbox.Checked)
            {
                var docCheck = ConfigManager.IsSettingTrue(ConfigManager.SettingName.ConvertDocOnUpload);
                if (_convertDocCheckbox.Checked != docCheck)
                {
                    ConfigManager.SetSetting(ConfigManager.SettingName.ConvertDocOnUpload, _convertDocCheckbox.Checked.ToString());
                }

                return;
            }

            // A non-premier user who checks the box is asked a question. Answering yes opens the
            // sites page in the default browser; either answer leads to the box being unchecked.
            if (DialogResult.Yes == MessageBoxHandler.ShowQuestion("You're currently not a Google Premier account holder." + Environment.NewLine +
               Environment.NewLine +
                                                             "If you check this then your videos and presentations will be broken" + Environment.NewLine +
                                                              Environment.NewLine + "Do you still want to convert your native document?"))
            {
                Process.Start(GoogleSitesUrl);
            }
            // Unchecking fires this handler again, and that pass takes the first branch, so the
            // stored setting is set to false if it was true.
            _convertDocCheckbox.Checked = false;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._convertDocCheckbox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _convertDocCheckbox
            // 
            this._convertDocCheckbox.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._convertDocCheckbox.AutoSize = true;
            this._convertDocCheckbox.Location = new System.Drawing.Point(39, 3);
            this._convertDocCheckbox.Name = "_convertDocCheckbox";
            this._convertDocCheckbox.Size = new System.Drawing.Size(151, 17);
            this._convertDocCheckbox.TabIndex = 0;
            this._convertDocCheckbox.Text = "Prevent uploaded documents from being converted";
            this._convertDocCheckbox.UseVisualStyleBackColor = true;
            this._convertDocCheckbox.CheckedChanged += new System.EventHandler(_convertDocCheckbox_CheckedChanged);
            // 
            // FennevoUploadControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._convertDocCheckbox);
            this.Name = "FennevoUploadControl";
            this.Size = new System.Drawing.Size(193, 24);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Data

        /// <summary>
        /// Created in InitializeComponent; its CheckedChanged event is wired to the handler above.
        /// </summary>
        private CheckBox _convertDocCheckbox;
        private IContainer components;

        #endregion
    }
}
