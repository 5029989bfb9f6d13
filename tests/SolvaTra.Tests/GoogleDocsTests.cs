/*
 * Checks the Google Docs service provider and the Google credential validator against a local
 * GDataStore. Accounts are registered through AbstractServiceProvider.AddAccount and then used to
 * create folders and to upload, list, move and delete files. The asserts check both the provider's
 * results and the files the store writes under a folder named after the user. The last test shows
 * that an upload refused after a server-side password change ends in an ApplicationException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.ServiceProviders;
using Solvatra.Providers.ServiceProviders.Google.Common;
using Xunit;

namespace SolvaTra.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, so these tests never share the
    /// store environment with a test running in parallel.
    /// </summary>
    [Collection("Environment")]
    public class GoogleDocsTests
    {
        // ann@example.com in the store (with a password file when one is given), added as a Google Docs account.
        private static ISolvaTraServiceProvider AddDocsAccount(GDataStore store, string password = null)
        {
            store.AddAccount("ann@example.com", password);
            // A random UniqueId registers a separate provider instance per test, so no two tests
            // read the same account.
            var settings = new AccountSettings(AccountType.Jive) { UniqueId = "docs-" + Guid.NewGuid().ToString("N"), UserName = "ann@example.com", ServiceProvider = "GoogleDocs" };
            // The credential always carries "pw"; the account's password in the store is the one
            // given to this helper, or none.
            return AbstractServiceProvider.AddAccount(settings, new NetworkCredential("ann@example.com", "pw"));
        }

        [Fact]
        public void CredentialValidatorAcceptsTheStoreAccountAndRefusesAWrongPassword()
        {
            using (var store = new GDataStore())
            {
                store.AddAccount("ann@example.com", "pw");
                var validator = new GoogleCredentialValidator();
                var good = new NetworkCredential("ann@example.com", "pw");
                // Passing ref lets the validator hand back a changed credential; here the call
                // only has to return without throwing.
                validator.ValidateCredentials(ref good);
                var bad = new NetworkCredential("ann@example.com", "other");
                // Same account, wrong password: the validator reports it as a SolvaTraException.
                Assert.Throws<SolvaTraException>(() => validator.ValidateCredentials(ref bad));
            }
        }

        [Fact]
        public void DocsAccountUploadsListsAndDeletesAgainstTheStore_ItsDownloadStopsAtTheHiddenContentTypeName()
        {
            using (var store = new GDataStore())
            {
                var docs = AddDocsAccount(store);
                // Adding the account registers its instance with the factory, which lists it under
                // "Google Docs Storage".
                Assert.Contains(docs, ServiceProviderFactory.GetAllProviderInstances("Google Docs Storage"));

                docs.CreateFolder("Reports", (SolvaTraFolder)null);
                // Index 0 is the root folder; a folder created with a null parent shows up as its
                // only child.
                SolvaTraFolder reports = docs.GetFoldersList()[0].Folders.Single();
                Assert.Equal("Reports", reports.Name);

                string local = Path.Combine(store.Home, "report.doc");
                File.WriteAllText(local, "first");
                // Uploaded under the title "report", yet listed below as "report.doc", so the name
                // keeps the local file's extension.
                docs.UploadFile(local, "report", reports, false);
                // The uploaded bytes land as the one .bin file in the account's folder of the
                // store.
                Assert.Equal("first", File.ReadAllText(Directory.GetFiles(Path.Combine(store.Path, "ann@example.com"), "*.bin").Single()));
                SolvaTraFileMetadata file = docs.GetFilesList(reports).Single();
                Assert.Equal("report.doc", file.Name);
                // The kind is told by hidden strings and the content type kept under a hidden
                // name, so the file is Unknown and its download stops where it reads "ContentType".
                Assert.Equal(OfficeFileType.Unknown, file.FileType);
                Assert.Throws<NullReferenceException>(() => docs.GetFile(file));

                docs.DeleteFile(file, true);
                // After the delete the folder lists nothing, and the account folder keeps exactly
                // one .xml file.
                Assert.Empty(docs.GetFilesList(reports));
                Assert.Single(Directory.GetFiles(Path.Combine(store.Path, "ann@example.com"), "*.xml"));
            }
        }

        [Fact]
        public void DocsAccountMovesAFileToAnotherFolder()
        {
            using (var store = new GDataStore())
            {
                var docs = AddDocsAccount(store);
                docs.CreateFolder("Drafts", (SolvaTraFolder)null);
                docs.CreateFolder("Final", (SolvaTraFolder)null);
                var folders = docs.GetFoldersList()[0].Folders;
                SolvaTraFolder drafts = folders.Single(f => f.Name == "Drafts"), final = folders.Single(f => f.Name == "Final");
                string local = Path.Combine(store.Home, "report.doc");
                File.WriteAllText(local, "first");
                docs.UploadFile(local, "report", drafts, false);

                // MoveFile takes the file, the folder it is in and the target folder.
                docs.MoveFile(docs.GetFilesList(drafts).Single(), drafts, final);
                Assert.Empty(docs.GetFilesList(drafts));
                Assert.Equal(new[] { "report.doc" }, docs.GetFilesList(final).Select(f => f.Name));
            }
        }

        [Fact]
        public void DocsAccountMovesAFileOutOfTheRootFolder()
        {
            using (var store = new GDataStore())
            {
                var docs = AddDocsAccount(store);
                docs.CreateFolder("Final", (SolvaTraFolder)null);
                SolvaTraFolder root = docs.GetFoldersList()[0], final = root.Folders.Single();
                string local = Path.Combine(store.Home, "report.doc");
                File.WriteAllText(local, "first");
                // UploadFile returns the new file's metadata, which is moved directly without
                // listing the root.
                SolvaTraFileMetadata file = docs.UploadFile(local, "report", root, false);

                docs.MoveFile(file, root, final);
                Assert.Equal(new[] { "report.doc" }, docs.GetFilesList(final).Select(f => f.Name));
            }
        }

        [Fact]
        public void DocsUploadRefusedAsUnauthorizedFailsWhenTheLookupOfTheFileOnlineFailsToo()
        {
            using (var store = new GDataStore())
            {
                var docs = AddDocsAccount(store, "pw");
                // The password is changed on the server after the account was added.
                File.WriteAllText(Path.Combine(store.Path, "ann@example.com", "password"), "changed");
                string local = Path.Combine(store.Home, "report.doc");
                File.WriteAllText(local, "first");

                // The target folder is built here and never created in the store, so looking the
                // file up online fails as well and the upload ends in an ApplicationException.
                Assert.Throws<ApplicationException>(() => docs.UploadFile(local, "report", new SolvaTraFolder(docs) { Name = "Reports" }, false));
            }
        }
    }
}
