/*
 * Lists the stored accounts that name a service provider and turns Add, Edit and Remove clicks
 * into the three AccountEngine events, after checks and a sign-in dialog. LoadAccounts fills the
 * shown array and the list rows together, so a row index picks the matching AccountSettings. After
 * a successful event, the click handlers reload both so the list shows what the subscriber
 * changed. Add and Edit refuse a second account with the same user name for the same service.
 * Remove refuses an account that still has an open remote document.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;
using SolvaTra.Resources;

namespace SolvaTra.CredentialManagement.Forms
{
    /// <summary>
    /// Manage Accounts: lists the add-in's storage accounts and adds, edits and removes them. The
    /// sign-in goes through SolvaTraLogin; the accounts and their providers are changed by whoever
    /// handles the AccountEngine events.
    /// </summary>
    public class UsersForm : Form
    {
        private readonly GalriTo texts = GalriTo.Instance;
        /// <summary>
        /// IntegralHeight off keeps the list at exactly 300 by 160 pixels instead of shrinking it
        /// to a whole number of rows.
        /// </summary>
        private readonly ListBox accounts = new ListBox { Location = new Point(8, 8), Size = new Size(300, 160), IntegralHeight = false };
        /// <summary>
        /// Sits over the list's top-left corner and is visible only while no account is listed.
        /// </summary>
        private readonly Label emptyAccount = new Label { Location = new Point(16, 16), AutoSize = true };
        private readonly Button edit;
        private readonly Button remove;
        /// <summary>
        /// LoadAccounts keeps this in step with accounts.Items: entry i is the account behind list
        /// row i, which Selected and SameUser rely on.
        /// </summary>
        private AccountSettings[] shown = new AccountSettings[0];

        /// <summary>
        /// Raised with a new account and the entered credentials; the subscriber does the adding,
        /// and this form only reloads the list afterwards.
        /// </summary>
        public event Action<AccountSettings, NetworkCredential> AccountEngineAddAction;
        public event Action<AccountSettings> AccountEngineRemoveAction;
        /// <summary>
        /// Raised with the account's current provider, its settings with the user name already
        /// updated, and the new credentials.
        /// </summary>
        public event Action<ISolvaTraServiceProvider, AccountSettings, NetworkCredential> AccountEngineModifyAction;

        public UsersForm()
        {
            Text = texts.GetStringResource("UsersForm_UsersForm_ProviderAccounts");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(400, 176);
            emptyAccount.Text = texts.GetStringResource("UsersForm_UsersForm_EmptyAccount");
            var add = new Button { Location = new Point(316, 8), Text = texts.GetStringResource("UsersForm_UsersForm_Add") };
            edit = new Button { Location = new Point(316, 38), Text = texts.GetStringResource("UsersForm_UsersForm_Edit") };
            remove = new Button { Location = new Point(316, 68), Text = texts.GetStringResource("UsersForm_UsersForm_Remove") };
            var close = new Button { Location = new Point(316, 145), DialogResult = DialogResult.Cancel, Text = texts.GetStringResource("Addin_Close") };
            add.Click += AddButtonClick;
            edit.Click += EditButtonClick;
            remove.Click += RemoveButtonClick;
            // Edit and Remove work on Selected, so they are enabled only while a row is selected.
            accounts.SelectedIndexChanged += (s, e) => edit.Enabled = remove.Enabled = accounts.SelectedIndex >= 0;
            Controls.AddRange(new Control[] { emptyAccount, accounts, add, edit, remove, close });
            CancelButton = close;
            // Runs after edit and remove are created, because LoadAccounts sets their Enabled
            // state.
            LoadAccounts();
        }

        /// <summary>The accounts of the services the add-in signs in to, as "user (service)".</summary>
        private void LoadAccounts()
        {
            // Accounts with no ServiceProvider are left out, so they cannot be edited or removed
            // here.
            shown = AccountsConfigManager.GetAccounts().Where(a => a.ServiceProvider != null).ToArray();
            accounts.Items.Clear();
            // Rows read "user (service)", e.g. user1 with service GoogleDocs gives "user1
            // (GoogleDocs)".
            accounts.Items.AddRange(shown.Select(a => (object)(a.UserName + " (" + a.ServiceProvider + ")")).ToArray());
            emptyAccount.Visible = shown.Length == 0;
            // Keeps the label drawn above the list so it shows over the empty list.
            emptyAccount.BringToFront();
            // The reloaded list has no selection, so both buttons start disabled.
            edit.Enabled = remove.Enabled = false;
        }

        private AccountSettings Selected
        {
            // Null when nothing is selected; otherwise the account at the same index in shown.
            get { return accounts.SelectedIndex < 0 ? null : shown[accounts.SelectedIndex]; }
        }

        /// <summary>True when another account of the service has this user.</summary>
        private bool SameUser(string service, string userName, AccountSettings except)
        {
            // The service must match exactly and the user name ignoring case; except is skipped by
            // reference, so an edited account does not clash with itself. Example: "User1" and
            // "user1" on one service clash, but the same name on two services does not.
            return shown.Any(a => a != except && a.ServiceProvider == service && string.Equals(a.UserName, userName, StringComparison.OrdinalIgnoreCase));
        }

        private void AddButtonClick(object sender, EventArgs e)
        {
            using (var login = new SolvaTraLogin())
            {
                if (login.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // No account is excluded, since the new one is not in shown yet.
                if (SameUser(login.ServiceProvider, login.UserName, null))
                {
                    MessageBoxHandler.ShowError(texts.GetStringResource("UsersForm_AddAccount_CannotAddAccountsSameUser"));
                    return;
                }

                // The new account gets a random id in "N" format (32 hex digits without hyphens),
                // which IsDefinedBySettings later matches on.
                var settings = new AccountSettings(AccountType.Jive) { UniqueId = Guid.NewGuid().ToString("N"), UserName = login.UserName, ServiceProvider = login.ServiceProvider };
                try
                {
                    // Any exception from the subscriber is logged and shown, and the list is still
                    // reloaded below.
                    AccountEngineAddAction(settings, login.Credentials);
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Error("The account could not be added: " + settings, ex);
                    MessageBoxHandler.ShowError(texts.GetStringResource("UsersForm_AddButtonClick_GettingCredentialsFailed"));
                }
            }

            // Reached after a completed sign-in whether the event succeeded or not; a cancelled
            // dialog or a duplicate user returns earlier without reloading.
            LoadAccounts();
        }

        /// <summary>Signs the account in again with the credentials given; its provider is replaced.</summary>
        private void EditButtonClick(object sender, EventArgs e)
        {
            AccountSettings settings = Selected;
            // The account's provider instance and a login validator for its service must both
            // exist before the sign-in dialog is offered.
            ISolvaTraServiceProvider provider = ServiceProviderFactory.GetProviderInstance(settings);
            if (provider == null || !SolvaTraLogin.Validators.ContainsKey(settings.ServiceProvider))
            {
                MessageBoxHandler.ShowError(texts.GetStringResource("UsersForm_EditButtonClick_AccountConfiguredIncorrectly"));
                return;
            }

            using (var login = new SolvaTraLogin(settings.ServiceProvider, settings.UserName))
            {
                if (login.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // The account itself is excluded, so keeping the same user name is allowed.
                if (SameUser(login.ServiceProvider, login.UserName, settings))
                {
                    MessageBoxHandler.ShowError(texts.GetStringResource("UsersForm_AddAccount_CannotAddAccountsSameUser"));
                    return;
                }

                // Changes the same object held in shown before the event hands it on.
                settings.UserName = login.UserName;
                AccountEngineModifyAction(provider, settings, login.Credentials);
            }

            LoadAccounts();
        }

        /// <summary>An account stays while a document of it is open.</summary>
        private void RemoveButtonClick(object sender, EventArgs e)
        {
            AccountSettings settings = Selected;
            // Only remote documents count: a non-local document whose provider was built from
            // these settings blocks the removal.
            if (DocumentState.GetAll().Any(s => !s.IsLocal && s.FileMetadata.Provider != null && s.FileMetadata.Provider.IsDefinedBySettings(settings)))
            {
                MessageBoxHandler.ShowError(texts.GetStringResource("UsersForm_RemoveButtonClick_CantRemoveAccountOpenDocuments"));
                return;
            }

            AccountEngineRemoveAction(settings);
            // Reloads from the stored accounts after the subscriber has handled the removal.
            LoadAccounts();
        }
    }
}
