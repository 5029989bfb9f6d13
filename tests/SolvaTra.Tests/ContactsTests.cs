/*
 * Drives the contacts controls (CollaboratorsList, SolvaTraContactPicker and ContactsListForm)
 * inside real WinForms forms, fed by an in-memory address book whose async calls complete on
 * thread-pool threads. Because results arrive later, the tests pump the message loop with Until
 * until a control reaches the expected state. Dialogs that block inside a click are handled from a
 * WinForms Timer, whose Tick keeps running on the UI thread while the modal loop is active. One
 * book yields six suggestions, and two separate books yield twelve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Contacts.Controls;
using SolvaTra.Contacts.Forms;
using SolvaTra.Contacts.Interfaces;
using Xunit;

namespace SolvaTra.Tests
{
    public class ContactsTests
    {
        /// <summary>An address book that answers on a worker thread, as the Google provider does.</summary>
        private sealed class AddressBook : ISolvaTraContactProvider
        {
            /// <summary>
            /// Three contacts built from name|address pairs; the third has an empty name, so the
            /// dialog shows it by address alone.
            /// </summary>
            private readonly List<SolvaTraContact> _contacts = new[] { "Ann|ann@x.test", "Bob|bob@x.test", "|carl@x.test" }
                .Select(c => new SolvaTraContact { Name = c.Split('|')[0], Emails = { new SolvaTraEmail(c.Split('|')[1], SolvaTraEmailTypes.Work) } }).ToList();
            public string ProviderName => "Book";
            public event GetContactsCompletedEventHandler GetContactsCompleted;
            public event GetContactGroupsCompletedEventHandler GetContactGroupsCompleted;
            public List<SolvaTraContact> GetContacts() => _contacts;
            public List<SolvaTraContact> GetContacts(SolvaTraContactsGroup group) => _contacts;
            /// <summary>
            /// The completion event is raised from a thread-pool thread, so the controls must bring
            /// the result back to the UI thread themselves; the caller's token is handed back in
            /// UserToken.
            /// </summary>
            public void GetContactsAsync(object token) => ThreadPool.QueueUserWorkItem(_ => GetContactsCompleted?.Invoke(this, new GetContactsCompletedEventArgs(_contacts) { UserToken = token }));
            /// <summary>
            /// The group is ignored, so every group answers with all three contacts.
            /// </summary>
            public void GetContactsAsync(SolvaTraContactsGroup group, object token) => GetContactsAsync(token);
            public List<SolvaTraContactsGroup> GetContactGroups() => new List<SolvaTraContactsGroup>();
            /// <summary>
            /// When FailGroups is set, the completion carries null groups and an Errors exception.
            /// The dialog test uses this case to check that loading still ends.
            /// </summary>
            public void GetContactGroupsAsync(object token) => ThreadPool.QueueUserWorkItem(_ => GetContactGroupsCompleted?.Invoke(this, FailGroups
                ? new GetContactGroupsCompletedEventArgs(null) { UserToken = token, Errors = new Exception("offline") }
                : new GetContactGroupsCompletedEventArgs(GetContactGroups()) { UserToken = token }));
            /// <summary>The groups request fails, as a provider's does offline.</summary>
            public bool FailGroups;
        }

        /// <summary>Lets the form's thread run until the condition holds (4 s at most), then asserts it.</summary>
        internal static void Until(Func<bool> condition)
        {
            // DoEvents lets queued UI-thread work and timer ticks run between checks, and the
            // condition is checked once more after the loop so a timeout fails the test.
            for (int i = 0; i < 200 && !condition(); i++) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(condition());
        }

        /// <summary>
        /// Searches every descendant by control name and requires exactly one match, so a missing
        /// or duplicated name throws.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        [Fact]
        public void CollaboratorsList_ShowsTheFileCollaborators_AndAddsTheAddressesPickedInTheContactsDialogAsReaders()
        {
            var book = new AddressBook();
            // The lambda passed to Fake.Of answers the member name GetContactProvider with the
            // book and any other name with the login string.
            var provider = Fake.Of<ISolvaTraServiceProvider>(m => m == "GetContactProvider" ? book : (object)"me@x.test");
            // A second account of the same login shares the address book, which is then taken once.
            var sameLogin = Fake.Of<ISolvaTraServiceProvider>(m => m == "GetContactProvider" ? book : (object)"me@x.test");
            var meta = new SolvaTraFileMetadata(provider);
            // The file starts with one read-write collaborator, whose address matches the book's
            // first contact.
            meta.Collaborators.Add(new SolvaTraCollaborator(new SolvaTraContact { Emails = { new SolvaTraEmail("ann@x.test", SolvaTraEmailTypes.Work) } }, SolvaTraPremissions.Readwrite));
            using (var form = new Form())
            {
                var list = new CollaboratorsList { Dock = DockStyle.Fill };
                form.Controls.Add(list);
                form.Show();
                list.Initialize(new[] { provider, sameLogin }, provider, meta);
                var row = Find<TextBox>(list, "hidden2008");
                // Six suggestions, not twelve: the book shared by both providers is expected to be
                // read only once.
                Until(() => row.AutoCompleteCustomSource.Count == 6);

                // Add... opens the contacts dialog: Ann is pre-checked (she is listed already), Bob is checked here.
                string[] nodes = null;
                // The click on hidden788 returns only after the dialog closes, so the dialog has
                // to be worked from a timer that ticks inside its modal loop.
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<ContactsListForm>().FirstOrDefault();
                    var tree = dialog == null ? null : Find<TreeView>(dialog, "treeView1");
                    // Waits until the tree holds all three contacts, since the dialog fills it
                    // asynchronously.
                    if (tree == null || tree.Nodes.Count < 3) return;
                    timer.Stop();
                    // Records every node, with + for checked ones, before anything changes, to
                    // capture which contacts were pre-checked.
                    nodes = tree.Nodes.Cast<TreeNode>().Select(n => n.Text + (n.Checked ? "+" : "")).ToArray();
                    tree.Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith("Bob")).Checked = true;
                    Find<Button>(dialog, "btnOk").PerformClick();
                };
                timer.Start();
                list.Controls.OfType<Button>().Single(b => b.Name == "hidden788").PerformClick();

                // Named contacts show as the name with the address in parentheses and the nameless
                // one as the address only; only the contact already listed is pre-checked.
                Assert.Equal(new[] { "Ann (ann@x.test)+", "Bob (bob@x.test)", "carl@x.test" }, nodes);
                Assert.Equal(new[] { "ann@x.test", "bob@x.test" }, list.SelectedCollaborators.Select(c => c.Contact.Emails[0].Address));
                // The existing collaborator keeps Readwrite, while the one added from the dialog
                // gets Read.
                Assert.Equal(new[] { SolvaTraPremissions.Readwrite, SolvaTraPremissions.Read }, list.SelectedCollaborators.Select(c => c.Permissions).ToArray());
                // With both rows filled in correctly, the list reports itself valid.
                Assert.True(list.ValidateControl());
            }
        }

        [Fact]
        public void CollaboratorsList_Refresh_KeepsTheRowsWhenTheQueryFails_AndListsTheCollaboratorsOfAFileThatHadNone()
        {
            // The first GetFileCollaborators answer is null, standing for a failed query, and the
            // second is a list of one collaborator. Dequeue serves them in click order.
            var answers = new Queue<List<SolvaTraCollaborator>>(new[] { null, new List<SolvaTraCollaborator>
                { new SolvaTraCollaborator(new SolvaTraContact { Emails = { new SolvaTraEmail("bob@x.test", SolvaTraEmailTypes.Work) } }, SolvaTraPremissions.Readwrite) } });
            var provider = Fake.Of<ISolvaTraServiceProvider>(m => m == "GetContactProvider" ? new AddressBook() : m == "GetFileCollaborators" ? answers.Dequeue() : (object)"me@x.test");
            using (var form = new Form())
            {
                var list = new CollaboratorsList { Dock = DockStyle.Fill };
                form.Controls.Add(list);
                form.Show();
                list.Initialize(new[] { provider }, provider, new SolvaTraFileMetadata(provider));
                // A row typed in but not saved, which a failed refresh must not discard.
                list.AddNewSharedControl().Email = "carl@x.test";
                int errors = 0;
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                // Counts each box returned by MessageBoxes.Open and closes it with OK; the timer
                // keeps ticking while the box's modal loop runs.
                timer.Tick += (s, e) => MessageBoxes.Open().ForEach(box => { errors++; box.DialogResult = DialogResult.OK; });
                timer.Start();
                var refresh = list.Controls.OfType<Button>().Single(b => b.Name == "hidden882");

                // The query answers nothing: an error, and the unsaved row stays.
                refresh.PerformClick();
                // The failed query shows exactly one error, and the unsaved row is still there.
                Assert.Equal(1, errors);
                Assert.Equal(new[] { "carl@x.test" }, list.SelectedCollaborators.Select(c => c.Contact.Emails[0].Address));

                // The file had no collaborators when the list opened; a refresh still asks its provider.
                refresh.PerformClick();
                timer.Stop();
                // No new error, and the refresh replaces the rows with the provider's collaborator
                // even though the metadata started with none.
                Assert.Equal(1, errors);
                Assert.Equal(new[] { "bob@x.test" }, list.SelectedCollaborators.Select(c => c.Contact.Emails[0].Address));
                // The suggestion list is still complete after the refreshes.
                Until(() => Find<TextBox>(list, "hidden2008").AutoCompleteCustomSource.Count == 6);
            }
        }

        [Fact]
        public void ContactPicker_SuggestsEveryAddressOfAllProviders()
        {
            using (var form = new Form())
            {
                var picker = new SolvaTraContactPicker();
                form.Controls.Add(picker);
                form.Show();
                picker.AddContactProvider(new AddressBook());
                // Two separate book instances, so nothing is treated as shared and the suggestions
                // double to twelve.
                picker.AddContactProvider(new AddressBook());
                picker.Populate();
                var box = picker.Controls.OfType<TextBox>().Single();
                Until(() => box.AutoCompleteCustomSource.Count == 12);
                Assert.Contains("bob@x.test", box.AutoCompleteCustomSource.Cast<string>());
                // Besides the bare address, a combined entry of the name, hidden1878, the address
                // and hidden1886 is expected.
                Assert.Contains("Bob" + "hidden1878" + "bob@x.test" + "hidden1886", box.AutoCompleteCustomSource.Cast<string>());
                // An address set in code reads back unchanged.
                picker.EmailAddress = "carl@x.test";
                Assert.Equal("carl@x.test", picker.EmailAddress);
            }
        }

        [Fact]
        public void ContactPicker_FilledBeforeItsFormIsShown_SuggestsTheAddresses()
        {
            // The Collaborate form fills its pickers in its constructor, before it is shown.
            var picker = new SolvaTraContactPicker();
            // The picker has no form and no handle yet, yet the suggestions must still arrive
            // while Until pumps messages.
            picker.AddContactProvider(new AddressBook());
            picker.Populate();
            Until(() => picker.Controls.OfType<TextBox>().Single().AutoCompleteCustomSource.Count == 6);
        }

        [Fact]
        public void ContactsDialog_EndsLoading_WhenAProviderCannotListItsGroups()
        {
            var dialog = new ContactsListForm();
            bool? loadingShown = null;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                Control label = Find<Control>(dialog, "lblLoadContactsText");
                // Keeps waiting while the tree has fewer than three nodes or the loading label is
                // visible, for up to 100 ticks of 50 ms (about 5 s). After that it records the
                // label's state and closes the dialog.
                if ((Find<TreeView>(dialog, "treeView1").Nodes.Count < 3 || label.Visible) && ++ticks < 100) return;
                timer.Stop();
                loadingShown = label.Visible;
                dialog.Close();
            };
            timer.Start();
            var emails = new List<SolvaTraEmail>();
            // ShowDialog blocks until the timer closes it, while this provider's groups request
            // fails.
            dialog.ShowDialog(new ISolvaTraContactProvider[] { new AddressBook { FailGroups = true } }, ref emails);
            // False, rather than null, shows that the timer recorded a state and that the loading
            // label was hidden by then.
            Assert.False(loadingShown);
        }
    }
}
