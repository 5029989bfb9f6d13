/*
 * Loads the add-in through AddinHost.Load into a Word.Application, with a Google Docs account on a
 * local GData store, and then drives its ribbon buttons by ID. Run owns the setup. It creates the
 * store and user, registers the account through AbstractServiceProvider.AddAccount before the
 * add-in loads, and passes the Word application, module, provider, home folder and store folder to
 * the test body. Its finally block shuts the module down and drops the provider instance. Each
 * test uploads a file and records the upload against the local path before Word opens it, so the
 * opened document is tracked as an online one.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using AddinExpress.MSO;
using IxriVia;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.ServiceProviders;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace SolvaTra.Tests
{
    /// <summary>
    /// The add-in started as Office starts it (OnConnection, OnStartupComplete) in the Word
    /// stand-in, with a Google Docs account on the local GData store; its ribbon clicked.
    /// </summary>
    [Collection("Environment")]
    public class AddinTests
    {
        [Fact]
        public void UpdateFileSendsTheEditedOnlineDocumentOverTheServerVersion()
        {
            Run((word, module, docs, home, store) =>
            {
                // The file is written under the store's home folder and uploaded to the first
                // folder the provider lists.
                string path = Path.Combine(home, "plan.doc");
                File.WriteAllText(path, "first");
                var uploaded = docs.UploadFile(path, "plan", docs.GetFoldersList()[0], false);
                // Recording the upload metadata against the local path before opening is what the
                // IsLocal assertion below relies on.
                DocumentPropertiesFileHandler.SetPropertiesByFile(path, uploaded);
                Word.Document document = word.Open(path);
                DocumentState state = DocumentState.GetByDocumentObject(document);
                Assert.False(state.IsLocal);

                // The content changes in memory only; the save button is expected to send it to
                // the server copy.
                document.Content = "second";
                Click(module, "adxsaveRibbonButton");

                // Read from the store: the provider's download needs the content type it keeps under a hidden name.
                Assert.Equal("second", File.ReadAllText(Directory.GetFiles(Path.Combine(store, "ann@example.com"), "*.bin").Single()));
                // The document is closed inside the body so this happens before Run shuts the
                // module down.
                document.Close();
            });
        }

        [Fact]
        public void DashboardToggleShowsAndHidesTheProviderPaneAndFollowsItsClose()
        {
            Run((word, module, docs, home, store) =>
            {
                string path = Path.Combine(home, "plan.doc");
                File.WriteAllText(path, "first");
                DocumentPropertiesFileHandler.SetPropertiesByFile(path, docs.UploadFile(path, "plan", docs.GetFoldersList()[0], false));
                Word.Document document = word.Open(path);
                DocumentState state = DocumentState.GetByDocumentObject(document);
                var toggle = (ADXRibbonButton)module.FindRibbonControl("adxdashboardRibbonButton");
                // The private field wordTaskPanesManager is read by reflection, so renaming that
                // field breaks this test at run time rather than at compile time.
                var panes = (AddinExpress.WD.ADXWordTaskPanesManager)typeof(IxriViaModule).GetField("wordTaskPanesManager", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(module);
                // Items[0] is taken as the provider pane; it is already visible when a tracked
                // document opens.
                var pane = panes.Items[0].TaskPaneInstance;
                Assert.True(pane.Visible);

                // The first click hides the pane and clears IsDashboardShown, and the second shows
                // it again and leaves the toggle pressed.
                Click(module, "adxdashboardRibbonButton");
                Assert.False(pane.Visible);
                Assert.False(state.IsDashboardShown);
                Click(module, "adxdashboardRibbonButton");
                Assert.True(pane.Visible);
                Assert.True(toggle.Pressed);

                // Closing the pane itself, not through the ribbon, must still clear the document
                // state and release the toggle.
                pane.Close();
                Assert.False(pane.Visible);
                Assert.False(state.IsDashboardShown);
                Assert.False(toggle.Pressed);
                document.Close();
            });
        }

        /// <summary>
        /// If the ID is not a button the cast throws; if no control is found, PerformClick runs on
        /// null and throws NullReferenceException. ProcessMessages then pumps queued messages so
        /// that handlers posted by the click finish before the caller asserts.
        /// </summary>
        internal static void Click(ADXAddinModule module, string id)
        {
            ((ADXRibbonButton)module.FindRibbonControl(id)).PerformClick();
            module.ProcessMessages();
        }

        /// <summary>
        /// The body receives, in order: the Word application, the module, the Google Docs provider,
        /// the store's home folder and the store's data folder.
        /// </summary>
        internal static void Run(Action<Word.Application, IxriViaModule, ISolvaTraServiceProvider, string, string> test)
        {
            using (var store = new GDataStore())
            {
                store.AddAccount("ann@example.com");
                ISolvaTraServiceProvider docs = null;
                var module = new IxriViaModule();
                try
                {
                    // A fresh Guid keeps the account id of each run distinct.
                    var settings = new AccountSettings(AccountType.Jive) { UniqueId = "addin-" + Guid.NewGuid().ToString("N"), UserName = "ann@example.com", ServiceProvider = "GoogleDocs" };
                    // The account is registered before Load so that the add-in starts with it
                    // already present.
                    docs = AbstractServiceProvider.AddAccount(settings, new NetworkCredential("ann@example.com", "pw"));
                    var word = new Word.Application();
                    AddinHost.Load(module, word);
                    test(word, module, docs, store.Home, store.Path);
                }
                finally
                {
                    // This runs even when the body fails. docs is null-checked because AddAccount
                    // may throw before the assignment, and the store is disposed only after this
                    // block.
                    module.OnBeginShutdown();
                    if (docs != null) ServiceProviderFactory.RemoveProviderInstance(docs);
                }
            }
        }
    }
}
