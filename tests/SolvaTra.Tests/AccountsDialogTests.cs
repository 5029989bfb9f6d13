using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonUI.LightUi;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.CredentialManagement;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class AccountsDialogTests
    {
        private static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        private static JiveAccountSettings Jive(string id, int priority) => new JiveAccountSettings
        {
            UniqueId = id, UserName = "alice", Enabled = true, Priority = priority, ServerAddress = new Uri("https://" + id + ".test/")
        };

        [Fact]
        public void ManageAccounts_ListsTheAccountsWithTheirStatus_AndSetAsDefaultSavesThePriorities()
        {
            using (var home = new TestHome())
            {
                AccountsHostContext.Ensure();
                var context = SolvaTraContext.Context;
                context.ProvidersManager = context.ProvidersManager ?? Fake.Of<IProviderManager>(m => m == "get_IsEmpty" ? (object)true : m.StartsWith("Get") ? null : (object)false);
                context.BrandingManager = context.BrandingManager ?? Fake.Of<IBrandingManager>(m => null);
                AccountsConfigManager.AccountsConfigFilePathForTesting = Path.Combine(home.Path, "accounts.config");
                SynchronizationContext old = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                try
                {
                    // The host's UI thread: the dialog runs on the thread that set up the context.
                    context.InitSynchronizationContext();
                    JiveAccountSettings first = Jive("one", 0), second = Jive("two", 1);
                    AccountsConfigManager.SetAccounts(first, second);

                    string[] before = null, after = null;
                    Func<Control, string[]> rows = list => ((IEnumerable)Field(Field(list, "_accountsItemsList"), "_accountsList")).Cast<object>()
                        .Select(r => ((LightLabel)Field(r, "_name")).Text + " " + ((LightLabel)Field(r, "_status")).Text + (((LightLabel)Field(r, "_default")).Visible ? " Default" : "")).ToArray();
                    var timer = new System.Windows.Forms.Timer { Interval = 50 };
                    timer.Tick += (s, e) =>
                    {
                        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Manage Accounts" || f.GetType().Name == "AccountsForm");
                        if (form == null) return;
                        timer.Stop();
                        var list = form.Controls.OfType<ScrollableVerticalControl>().Single();
                        context.Invoke(this, new ConnectionStateChangedEventArgs(first, ConnectionState.NotInitialized, ConnectionState.Connected));
                        before = rows(list);

                        // Right-click on the second row opens its menu; "Set as default" swaps the priorities.
                        typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Right, 1, 50, 60, 0) });
                        var menu = (ContextMenuStrip)Field(Field(list, "_accountsItemsList"), "_actionsMenu");
                        Assert.Equal(new[] { "Set as default", "Edit", "Disable", "Remove" }, menu.Items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Text));
                        typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(menu.Items[0]) });
                        menu.Close();
                        after = rows(list);
                        form.Close();
                    };
                    timer.Start();
                    AccountsController.ShowAccounts();
                    timer.Dispose();

                    Assert.Equal(new[] { "https://one.test/ - alice Connected Default", "https://two.test/ - alice Connecting" }, before);
                    Assert.Equal(new[] { "https://two.test/ - alice Connecting Default", "https://one.test/ - alice Connected" }, after);
                    Assert.Equal(new[] { "two0", "one1" }, AccountsUserSettingsXmlHandler.GetByPath(AccountsConfigManager.AccountsConfigFilePathForTesting).Accounts
                        .Cast<JiveAccountSettings>().OrderBy(a => a.Priority).Select(a => a.UniqueId + a.Priority));
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(old);
                    AccountsConfigManager.AccountsConfigFilePathForTesting = null;
                }
            }
        }
    }
}
