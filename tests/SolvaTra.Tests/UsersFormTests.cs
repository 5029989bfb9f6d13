/*
 * Drives Manage Accounts from the ribbon through to a saved account, and the sign-in dialog on its
 * own with a wrong password, both against a GData store under a fresh HOME. The ribbon click and
 * ShowDialog don't return until their dialogs close, so in each test a 50 ms WinForms timer acts
 * on whichever dialog is open. Open and SignIn are the steps the ticks share.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using IxriVia;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Utilities;
using SolvaTra.CredentialManagement.Forms;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace SolvaTra.Tests
{
    /// <summary>
    /// Manage Accounts: the module's UsersForm and its sign-in dialog, driven as a user would.
    /// </summary>
    [Collection("Environment")]
    public class UsersFormTests
    {
        /// <summary>
        /// The newest open form of the type, or null when none is open.
        /// </summary>
        private static T Open<T>() where T : Form => Application.OpenForms.OfType<T>().LastOrDefault();

        /// <summary>
        /// The dialog's service chosen, its fields typed, OK clicked once the timer's tick is over
        /// (a tick that waits in a modal loop keeps the timer from ticking again).
        /// </summary>
        private static void SignIn(SolvaTraLogin login, string service, string user, string password)
        {
            login.Controls.OfType<ComboBox>().Single().SelectedItem = service;
            // The user and password boxes are taken by position inside the panel's first control.
            TextBox[] fields = login.Controls.OfType<Panel>().Single().Controls[0].Controls.OfType<TextBox>().ToArray();
            fields[0].Text = user;
            fields[1].Text = password;
            login.BeginInvoke((Action)login.Controls.OfType<Button>().First().PerformClick);
        }

        [Fact]
        public void ManageAccounts_AddSignsInThroughTheModuleAndKeepsTheAccountWithItsPassword()
        {
            using (var store = new GDataStore())
            {
                store.AddAccount("ann@example.com", "pw");
                var module = new IxriViaModule();
                AccountSettings added = null;
                try
                {
                    AddinHost.Load(module, new Word.Application());
                    string[] listed = null;
                    bool signedIn = false;
                    var timer = new Timer { Interval = 50 };
                    timer.Tick += (s, e) =>
                    {
                        foreach (Form box in MessageBoxes.Open()) box.DialogResult = DialogResult.OK;
                        var login = Open<SolvaTraLogin>();
                        var users = Open<UsersForm>();
                        if (login != null && login.Visible)
                        {
                            // A second visit means the sign-in was refused: the dialog goes, the test fails.
                            if (signedIn) login.Close(); else SignIn(login, "GoogleDocs", "ann@example.com", "pw");
                            signedIn = true;
                        }
                        else if (users != null && listed == null)
                        {
                            // listed is set to an empty array at once, so ticks that come while
                            // Add's dialog is open don't post a second Add.
                            listed = new string[0];
                            // Posted rather than run in the tick: Add opens the sign-in dialog and
                            // waits, and the list is read and the form closed only after it
                            // returns.
                            users.BeginInvoke((Action)(() =>
                            {
                                users.Controls.OfType<Button>().Single(b => b.Text == "Add").PerformClick();
                                listed = users.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray();
                                users.Close();
                            }));
                        }
                    };
                    timer.Start();
                    ((ADXRibbonButton)module.FindRibbonControl("adxaccountsRibbonButton")).PerformClick();
                    // The ribbon click returns once the users form has closed.
                    timer.Dispose();

                    Assert.Equal(new[] { "ann@example.com (GoogleDocs)" }, listed);
                    // The account must be kept in the accounts config, have a live provider
                    // instance under Ann's name, and be written to AccountsSettings.config with
                    // its password.
                    added = AccountsConfigManager.GetAccounts().Single(a => a.ServiceProvider == "GoogleDocs");
                    Assert.Equal("ann@example.com", ServiceProviderFactory.GetProviderInstance(added.UniqueId).AccountName);
                    var saved = AccountsUserSettingsXmlHandler.GetByPath(System.IO.Path.Combine(CommonUtils.AppDataPath, "AccountsSettings.config"));
                    Assert.Equal("pw", ((BasicCredentialsInfo)saved.Accounts.Single(a => a == added).Credentials).Password);
                }
                finally
                {
                    module.OnBeginShutdown();
                    // Removed only if it was added, so a failed sign-in leaves nothing to clean
                    // up.
                    if (added != null) AccountsConfigManager.RemoveAccount(added);
                }
            }
        }

        [Fact]
        public void SignIn_WithAWrongPassword_ShowsTheProductsMessageAndGivesNoCredentials()
        {
            using (var store = new GDataStore())
            using (var login = new SolvaTraLogin())
            {
                store.AddAccount("ann@example.com", "pw");
                string message = null;
                var timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    // An open message box is read and answered; once one has been seen and closed,
                    // the next tick closes the dialog; before that, a visible dialog is signed in
                    // with the wrong password.
                    Form box = MessageBoxes.Open().FirstOrDefault();
                    if (box != null)
                    {
                        message = MessageBoxes.TextOf(box);
                        box.DialogResult = DialogResult.OK;
                    }
                    else if (message != null)
                    {
                        login.Close();
                    }
                    else if (login.Visible)
                    {
                        SignIn(login, "GoogleDocs", "ann@example.com", "wrong");
                    }
                };
                timer.Start();
                // Closing the dialog from the tick ends ShowDialog with Cancel, and no credentials
                // are kept.
                DialogResult result = login.ShowDialog();
                timer.Dispose();

                Assert.Equal("Could not verify credentials with type: GoogleDocs.", message);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.Null(login.Credentials);
            }
        }
    }
}
