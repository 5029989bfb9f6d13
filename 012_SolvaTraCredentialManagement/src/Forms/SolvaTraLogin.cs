using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using SolvaTra.Common;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;
using SolvaTra.Resources;
using Solvatra.Providers.ServiceProviders.Google.Common;
using Solvatra.Providers.ServiceProviders.VelnoDor;

namespace SolvaTra.CredentialManagement.Forms
{
    /// <summary>
    /// Asks for an account's service and credentials, and checks them against the service through
    /// its ISolvaTraCredentialValidator before the account is added or changed.
    /// </summary>
    public class SolvaTraLogin : Form
    {
        /// <summary>
        /// The services AbstractServiceProvider.AddAccount knows, each with its validator.
        /// </summary>
        internal static readonly Dictionary<string, ISolvaTraCredentialValidator> Validators = new Dictionary<string, ISolvaTraCredentialValidator>
        {
            { Provider.GoogleDocs.ToString(), new GoogleCredentialValidator() },
            { Provider.GoogleSites.ToString(), new GoogleCredentialValidator() },
            { VelnoDorHelper.ProviderName, new VelnoDorCredentialsValidator() },
        };

        private readonly GalriTo texts = GalriTo.Instance;
        private readonly ComboBox services = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(94, 36), Width = 200 };
        private readonly Panel fields = new Panel { Location = new Point(0, 64), Size = new Size(310, 70) };
        private ILoginControl loginControl;

        /// <summary>
        /// With a service, the dialog signs in to that service only (an account's edit), the user
        /// name filled in.
        /// </summary>
        public SolvaTraLogin(string service = null, string userName = null)
        {
            Text = texts.GetStringResource("SolvaTraLogin_SolvaTraLogin_EnterYourCredentials");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(310, 172);
            // The items are the keys of Validators, so the selected item always indexes that
            // dictionary.
            services.Items.AddRange(Validators.Keys.ToArray());
            services.SelectedIndexChanged += (s, e) => ShowLoginControl();
            var ok = new Button { Location = new Point(148, 140), Text = texts.GetStringResource("Common_OK") };
            ok.Click += OkButtonClick;
            var cancel = new Button { Location = new Point(229, 140), DialogResult = DialogResult.Cancel, Text = texts.GetStringResource("Addin_Cancel") };
            Controls.AddRange(new Control[]
            {
                new Label { Text = texts.GetStringResource("SolvaTraLogin_SolvaTraLogin_EnterYourCredentials"), Location = new Point(8, 10), AutoSize = true },
                new Label { Text = texts.GetStringResource("SolvaTraLogin_SolvaTraLogin_Service"), Location = new Point(4, 39), AutoSize = true },
                services, fields, ok, cancel,
            });
            AcceptButton = ok;
            CancelButton = cancel;
            if (service != null)
            {
                // Selecting the item raises SelectedIndexChanged, which builds loginControl; the
                // service must be one of the Validators keys or loginControl is still null on the
                // next line.
                services.SelectedItem = service;
                // An edit cannot move the account to another service.
                services.Enabled = false;
                // Only the user name is filled in; the password must be typed again.
                loginControl.Credentials = new NetworkCredential(userName, "");
            }
        }

        /// <summary>The chosen service (AccountSettings.ServiceProvider), or null.</summary>
        public string ServiceProvider
        {
            get { return services.SelectedItem as string; }
        }

        /// <summary>The user name as typed.</summary>
        public string UserName { get; private set; }

        /// <summary>The credential the service accepted, as its validator completed it.</summary>
        public NetworkCredential Credentials { get; private set; }

        private void ShowLoginControl()
        {
            // One login control at a time: a change of service replaces the previous one.
            fields.Controls.Clear();
            loginControl = Validators[ServiceProvider].GetLoginControl();
            fields.Controls.Add((Control)loginControl);
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            if (ServiceProvider == null)
            {
                MessageBoxHandler.ShowError(texts.GetStringResource("SolvaTraLogin_OkButtonClick_SelectProvider"));
                return;
            }

            ISolvaTraCredentialValidator validator = Validators[ServiceProvider];
            NetworkCredential credential = loginControl.Credentials;
            string userName = credential.UserName;
            // The e-mail form is checked before the service is contacted, and only for services
            // whose validator requires it.
            bool valid = !validator.RequiresEmail || CommonUtilities.IsEmail(userName);
            if (valid)
            {
                try
                {
                    // Passed by ref: the validator may complete or replace the credential, and the
                    // result is what Credentials returns.
                    validator.ValidateCredentials(ref credential);
                }
                catch (Exception ex)
                {
                    // Logs the service, the user name and the message, never the password.
                    LoggerManager.Logger.Warn("The {0} sign-in of {1} failed: {2}", ServiceProvider, userName, ex.Message);
                    valid = false;
                }
            }

            // A malformed e-mail and a rejected sign-in show the same message, and the dialog
            // stays open.
            if (!valid)
            {
                MessageBoxHandler.ShowError(texts.GetStringResource("SolvaTraLogin_SetUIResults_CouldNotVerifyCredentials"), ServiceProvider);
                return;
            }

            // Set only once the service accepted the credential.
            UserName = userName;
            Credentials = credential;
            DialogResult = DialogResult.OK;
        }
    }
}
