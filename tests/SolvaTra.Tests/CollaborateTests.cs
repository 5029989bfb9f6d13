/*
 * Exercises the add-in's Collaborate and Copy Link ribbon commands on a Google Docs document that
 * OpenOnline uploads and reopens in Word. The Collaborate test puts a contact into the account's
 * Google contacts and adds a second, Google Sites, account for the same user. A WinForms timer
 * then answers the UI that the permissions command opens. It first reads the listed collaborators
 * and adds Bob with read-write rights, then clicks Update, and finally captures and dismisses the
 * resulting message box. The assertions run only after the click returns and check the shared
 * contact provider, the listed and suggested contacts, the message text and the stored permission.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using IxriVia.Forms;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.ServiceProviders;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace SolvaTra.Tests
{
    /// <summary>
    /// The Collaborate and link commands of the add-in on a Google Docs document reopened from its
    /// side file, as the example host runs them (AddinTests.Run).
    /// </summary>
    [Collection("Environment")]
    public class CollaborateTests
    {
        /// <summary>
        /// Writes plan.doc with the text "plan" under home, uploads it to the first listed folder
        /// and records the upload on the local file. It returns the opened document, and the
        /// metadata comes back through file for later checks.
        /// </summary>
        private static Word.Document OpenOnline(Word.Application word, ISolvaTraServiceProvider docs, string home, out SolvaTraFileMetadata file)
        {
            string path = Path.Combine(home, "plan.doc");
            File.WriteAllText(path, "plan");
            file = docs.UploadFile(path, "plan", docs.GetFoldersList()[0], false);
            DocumentPropertiesFileHandler.SetPropertiesByFile(path, file);
            return word.Open(path);
        }

        [Fact]
        public void CollaborateListsTheCollaborators_AndUpdateGivesTheAddedContactWriteAccess()
        {
            AddinTests.Run((word, module, docs, home, store) =>
            {
                // The contact is added with the same credentials as the account, and "default"
                // addresses the signed-in user's contacts, so Bob becomes one of the account's
                // contacts.
                var contacts = new ContactsService { Credentials = new GDataCredentials("ann@example.com", "pw") };
                var bob = new ContactEntry { Title = new AtomTextConstruct(AtomTextConstructElementType.Title, "Bob") };
                bob.Emails.Add(new EMail { Address = "bob@example.com", Rel = "http://schemas.google.com/g/2005#work" });
                contacts.Insert(new Uri(ContactsQuery.CreateContactsUri("default")), bob);
                // A second account for the same user on another service; the test later asserts
                // that both providers hand out the same contact provider.
                var sites = AbstractServiceProvider.AddAccount(new AccountSettings(AccountType.Jive) { UniqueId = "sites-ann", UserName = "ann@example.com", ServiceProvider = "GoogleSites" }, new NetworkCredential("ann@example.com", "pw"));
                SolvaTraFileMetadata file;
                Word.Document document = OpenOnline(word, docs, home, out file);

                // Both values are set by the timer ticks on the UI thread and read only after the
                // command returns.
                string[] listed = null;
                string message = null;
                var timer = new Timer { Interval = 100 };
                // Each tick checks for a message box first, so once Update produces one the timer
                // stops and dismisses it; until then the tick looks for the Collaborate form.
                timer.Tick += (s, e) =>
                {
                    Form box = MessageBoxes.Open().FirstOrDefault();
                    if (box != null)
                    {
                        timer.Stop();
                        message = MessageBoxes.TextOf(box);
                        // Setting DialogResult on a modally shown form closes it, which releases
                        // the command waiting on it.
                        box.DialogResult = DialogResult.OK;
                        return;
                    }
                    var form = Application.OpenForms.OfType<CollaborateForm>().FirstOrDefault();
                    // Once listed is set, boxes stays empty and the tick returns, so the form is
                    // filled in only once. Each TextBox named hidden2008 found in the nested
                    // controls yields one collaborator address.
                    var boxes = form == null || listed != null ? new TextBox[0] : form.Controls.Find("hidden2008", true).Cast<TextBox>().ToArray();
                    if (boxes.Length == 0) return;
                    listed = boxes.Select(b => b.Text).ToArray();
                    // The new row is given Bob's address and the Readwrite permission.
                    var row = form.Controls.OfType<SolvaTra.Contacts.Controls.CollaboratorsList>().Single().AddNewSharedControl();
                    row.Email = "bob@example.com";
                    row.SetPermission(new SolvaTraCollaborator(null, SolvaTraPremissions.Readwrite), false);
                    var update = form.Controls.Find("updateButton", true).Cast<Button>().Single();
                    // BeginInvoke lets this tick return before Update runs on the form's message
                    // loop, so the later message box can be caught by a following tick.
                    form.BeginInvoke((Action)update.PerformClick);
                };
                timer.Start();
                // The timer is started before the click so that its ticks can answer the form and
                // message box the command opens while the click is still running.
                AddinTests.Click(module, "adxpermissionsRibbonButton");
                document.Close();
                // The Sites account is removed here; Run removes only the Docs provider.
                ServiceProviderFactory.RemoveProviderInstance(sites);

                Assert.Same(docs.GetContactProvider(), sites.GetContactProvider());
                // Before Bob was added, the owner was the only collaborator listed.
                Assert.Equal(new[] { "ann@example.com" }, listed);
                // The contact picker's suggestions come from the account's Google contacts.
                Assert.Equal("bob@example.com", docs.GetContactProvider().GetContacts().Single().Emails[0].Address);
                Assert.Equal("Collaborators Updated.", message);
                // The Readwrite set in the row is read back from the service as Write.
                Assert.Contains(docs.GetFileCollaborators(file), c => c.Contact.Emails[0].Address == "bob@example.com" && c.Permissions == SolvaTraPremissions.Write);
            });
        }

        [Fact]
        public void CopyLinkGivesTheDocumentsPageInTheService()
        {
            AddinTests.Run((word, module, docs, home, store) =>
            {
                SolvaTraFileMetadata file;
                Word.Document document = OpenOnline(word, docs, home, out file);

                // The command puts the document's link on the clipboard; the checks below require
                // the AlternateUrl and not a feed address.
                AddinTests.Click(module, "adxcopyLinkRibbonButton");
                document.Close();

                Assert.Equal(file.AlternateUrl, Clipboard.GetText());
                Assert.DoesNotContain("/feeds/", file.AlternateUrl);
            });
        }
    }
}
