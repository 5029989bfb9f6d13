using System;
using System.Windows.Forms;
using SolvaTra.Common.Objects;
using Solvatra.Providers.ServiceProviders.Google.GoogleSites.Account;
using System.Diagnostics;
using SolvaTra.Common.Config;
using System.Drawing;

namespace SolvaTra.FileBrowser.Controls
{
    /// <summary>
    /// Handles requests to add a new site to the
    /// specified site (google) account
    /// </summary>
    public class AddSiteForm : Form
    {
        /// <value>The example url</value>
        private const string _sampleUrl = "Example: http://sites.google.com/site/MySite";

        /// <summary>
        /// Creates an instance of AddSiteForm
        /// </summary>
        /// <param name="account">
        /// The account that sites will be added to
        /// </param>
        public AddSiteForm(SolvatraAccount account)
        {
            _account = account;

            // Required for designer support
            InitializeComponent();
        }

        #region Dispose Method

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.txtSiteName = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.lblSiteURL = new System.Windows.Forms.Label();
			this.btnAdd = new System.Windows.Forms.Button();
			this.lblSampleURL = new System.Windows.Forms.Label();
			this.txtSiteURL = new System.Windows.Forms.TextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.llblTutorial = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// txtSiteName
			// 
			this.txtSiteName.Location = new System.Drawing.Point(80, 31);
			this.txtSiteName.MaxLength = 50;
			this.txtSiteName.Name = "txtSiteName";
			this.txtSiteName.Size = new System.Drawing.Size(347, 20);
			this.txtSiteName.TabIndex = 2;
			this.txtSiteName.TextChanged += new System.EventHandler(this.TxtSiteNameTextChanged);
			// 
			// btnOK
			// 
			this.btnOK.BackColor = System.Drawing.SystemColors.Control;
			this.btnOK.Location = new System.Drawing.Point(169, 57);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(73, 25);
			this.btnOK.TabIndex = 11;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.BtnOKClick);
			// 
			// lblSiteURL
			// 
			this.lblSiteURL.AutoSize = true;
			this.lblSiteURL.Location = new System.Drawing.Point(3, 34);
			this.lblSiteURL.Name = "lblSiteURL";
			this.lblSiteURL.Size = new System.Drawing.Size(59, 13);
			this.lblSiteURL.TabIndex = 2;
			this.lblSiteURL.Text = "Site Name:";
			// 
			// btnAdd
			// 
			this.btnAdd.Enabled = false;
			this.btnAdd.Location = new System.Drawing.Point(248, 57);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(98, 25);
			this.btnAdd.TabIndex = 3;
			this.btnAdd.Text = "Add";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new System.EventHandler(this.BtnAddClick);
			// 
			// lblSampleURL
			// 
			this.lblSampleURL.AutoSize = true;
			this.lblSampleURL.Location = new System.Drawing.Point(3, 9);
			this.lblSampleURL.Name = "lblSampleURL";
			this.lblSampleURL.Size = new System.Drawing.Size(62, 13);
			this.lblSampleURL.TabIndex = 4;
			this.lblSampleURL.Text = "Site URL:";
			// 
			// txtSiteURL
			// 
			this.txtSiteURL.ForeColor = System.Drawing.Color.DarkGray;
			this.txtSiteURL.Location = new System.Drawing.Point(80, 5);
			this.txtSiteURL.Name = "txtSiteURL";
			this.txtSiteURL.Size = new System.Drawing.Size(347, 20);
			this.txtSiteURL.TabIndex = 1;
			this.txtSiteURL.Text = "Example: http://sites.google.com/site/MySite";
			this.txtSiteURL.TextChanged += new System.EventHandler(this.TxtSiteURLTextChanged);
			this.txtSiteURL.Leave += new System.EventHandler(this.TxtSiteURLLeave);
			this.txtSiteURL.Enter += new System.EventHandler(this.TxtSiteURLEnter);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(352, 57);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 25);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.BtnCancelClick);
			// 
			// llblTutorial
			// 
			this.llblTutorial.AutoSize = true;
			this.llblTutorial.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.llblTutorial.Location = new System.Drawing.Point(61, 8);
			this.llblTutorial.Name = "llblTutorial";
			this.llblTutorial.Size = new System.Drawing.Size(19, 13);
			this.llblTutorial.TabIndex = 12;
			this.llblTutorial.TabStop = true;
			this.llblTutorial.Text = "???";
			this.llblTutorial.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LlblTutorialLinkClicked);
			// 
			// AddSiteForm
			// 
			this.AcceptButton = this.btnAdd;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(432, 88);
			this.Controls.Add(this.llblTutorial);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtSiteURL);
			this.Controls.Add(this.lblSampleURL);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblSiteURL);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.txtSiteName);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddSiteForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Site";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox txtSiteURL;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label lblSiteURL;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.LinkLabel llblTutorial;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblSampleURL;
		private System.Windows.Forms.TextBox txtSiteName;

        #endregion

        #region Properties

        /// <value>The site url the user entered</value>
        public string SiteUrl
        {
            get { return _siteUrl; }

            set { _siteUrl = value; }
        }

        /// <value>The final site name the user entered</value>
        public string SiteFriendlyName
        {
            get { return _siteName; }

            set { _siteName = value; }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles when the user clicks cancel, closes the
        /// dialog.
        /// </summary>
        private void BtnCancelClick(object sender, EventArgs e)
        {
            // Cancel returns without writing any settings.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Handles when the user clicks Add, adds the site
        /// to the account.
        /// </summary>
        private void BtnAddClick(object sender, EventArgs e)
        {
            // Update the config file
            GoogleSitesAccountSettings settings =
                new GoogleSitesAccountSettings(_account.Settings);
            // The settings are built from a copy wrapper over the account settings. Nothing is
            // stored until ConfigManager.SetAccount runs.
            GoogleSitesAccountSettings.GoogleSiteSettings siteInfo =
                new GoogleSitesAccountSettings.GoogleSiteSettings();

            siteInfo.SiteName = SiteFriendlyName;
            siteInfo.SiteUrl = SiteUrl;

            settings.AddSite(siteInfo);

            // Saving happens before the dialog closes, so the site is stored even if the caller
            // ignores the result.
            ConfigManager.SetAccount(settings);

            // OK tells the caller that SiteUrl and SiteFriendlyName hold the added site.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Restores the sample url when the user leaves
        /// the site url empty.
        /// </summary>
        private void TxtSiteURLLeave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtSiteURL.Text))
            {
                txtSiteURL.Text = _sampleUrl;
                txtSiteURL.ForeColor = Color.DarkGray;
            }
        }

        /// <summary>
        /// Clears sample url when clicked on.
        /// </summary>
        private void TxtSiteURLEnter(object sender, EventArgs e)
        {
            // The designer text of txtSiteURL must equal _sampleUrl exactly, or the sample is
            // never cleared and is parsed as input.
            if (_sampleUrl == txtSiteURL.Text)
            {
                txtSiteURL.Text = string.Empty;
                txtSiteURL.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Handles when users enter a site name, if there are no
        /// characters, disable the Add button.
        /// </summary>
        private void TxtSiteNameTextChanged(object sender, EventArgs e)
        {
            // Set the site name
            SiteFriendlyName = txtSiteName.Text.Trim();

            // Check if empty
            if (txtSiteName.Text.Trim() == string.Empty)
            {
                // This handler only ever disables Add. It is enabled again only by a valid URL in
                // TxtSiteURLTextChanged, so a blank name blocks saving until the URL is edited.
                btnAdd.Enabled = false;
                return;
            }
        }

        /// <summary>
        /// Handles when the user enters a site url, extracts
        /// the site name and validates the url.
        /// </summary>
        private void TxtSiteURLTextChanged(object sender, EventArgs e)
        {
            // Nothing entered
            if (txtSiteURL.Text.Trim().Length == 0)
                return;

            // Sample url is shown
            if (txtSiteURL.Text == _sampleUrl)
                return;

            // Only handle site addresses
            if (txtSiteURL.Text.IndexOf("sites.google.com") == -1 &&
                txtSiteURL.Text.IndexOf("http://") == -1)
                return;

            // Text that holds neither marker returns early and leaves the Add button, the colour
            // and SiteUrl as they were.
            string url = txtSiteURL.Text;

            // Make sure url ends with '/'
            if (url[url.Length - 1] != '/')
                url = url + "/";

            bool valid = false;
            string name = string.Empty;
            int nameStart = 0;

            if (url.IndexOf("/a/") != -1)
            {
                // Skip the domain part
                name = url.Substring(url.IndexOf("/a/") + "/a/".Length);

                if (name.IndexOf("/") != -1)
                {
                    name = name.Substring(name.IndexOf("/") + 1);
                    nameStart = url.Length - name.Length;

                    // Extract name
                    if (name.IndexOf("/") != -1)
                    {
                        name = name.Substring(0, name.IndexOf("/"));
                        valid = true;
                    }
                }
            }
            else if (url.IndexOf("/site/") != -1)
            {
                name = url.Substring(url.IndexOf("/site/") + "/site/".Length);
                nameStart = url.Length - name.Length;

                // Extract name
                if (name.IndexOf("/") != -1)
                {
                    name = name.Substring(0, name.IndexOf("/"));
                    valid = true;
                }
                else if (name.Trim() != string.Empty)
                {
                    valid = true;
                }
            }

            if (valid)
            {
                txtSiteURL.ForeColor = Color.Black;
                btnAdd.Enabled = true;

                // Set URL
                SiteUrl = url.Substring(0, nameStart + name.Length) + "/";
                // Setting this text raises TxtSiteNameTextChanged, which copies the trimmed name
                // into SiteFriendlyName. The user may then edit the name without touching the URL.
                txtSiteName.Text = name;
            }
            else
            {
                txtSiteURL.ForeColor = Color.Red;
                SiteUrl = string.Empty;
                txtSiteName.Clear();
                btnAdd.Enabled = false;
            }
        }

        /// <summary>
        /// Opens the sites web page
        /// </summary>
        private void BtnOKClick(object sender, EventArgs e)
        {
            // Open web browser
            try
            {
                // Starting the browser can fail, for example when no handler is registered. The
                // error is shown instead of being thrown from the click handler.
                Process.Start("http://sites.google.com/");
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the site creation instruction page
        /// </summary>
        private void LlblTutorialLinkClicked(object sender,
                                             LinkLabelLinkClickedEventArgs e)
        {
            // Open web browser
            try
            {
                Process.Start("http://www.google.com/support/sites/bin/" +
                              "answer.py?hl=en&answer=182714");
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region Properties

        /// <value>The user reference</value>
        private readonly SolvatraAccount _account;

        /// <value>The site url</value>
        private string _siteUrl;

        /// <value>The site friendly name</value>
        private string _siteName;

        #endregion
    }
}
