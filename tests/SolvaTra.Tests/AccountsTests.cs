/*
 * Exercises the accounts settings store through AccountsConfigManager and
 * AccountsUserSettingsXmlHandler: adding, updating and removing accounts with their passwords kept
 * out of the file, events raised when the file is edited outside the manager, migration of older
 * settings files, and reading a file that holds a bad account. Each test runs inside a TestHome
 * scope and reads the file back with GetByPath to check what was actually written. Tests that
 * redirect the file through AccountsConfigFilePathForTesting set it back to null in a finally
 * block, so later tests use the default path again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Config.Notifications;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using Xunit;

namespace SolvaTra.Tests
{
    /// <summary>
    /// Membership in the Environment collection, whose definition disables parallelization, keeps
    /// these tests from running alongside the others in it while they write the shared app data
    /// folder and static manager state.
    /// </summary>
    [Collection("Environment")]
    public class AccountsTests
    {
        /// <summary>
        /// Default location of the accounts file; the tests read it directly to check what the
        /// manager persisted.
        /// </summary>
        private static string DefaultPath => Path.Combine(CommonUtilities.AppDataPath, "AccountsSettings.config");

        /// <summary>
        /// Builds a JiveAccountSettings with basic credentials in which only the id and password
        /// vary, so two calls with one id model the same account saved with different secrets.
        /// </summary>
        private static JiveAccountSettings Jive(string id, string password) => new JiveAccountSettings
        {
            UniqueId = id, UserName = "alice", ServerAddress = new Uri("https://jive.test/"),
            Credentials = new BasicCredentialsInfo { UserName = "alice", Password = password }
        };

        /// <summary>
        /// Takes one account through its whole life, with the password expected in the credential
        /// store rather than in the file.
        /// </summary>
        [Fact]
        public void Accounts_AreAddedUpdatedListedAndRemoved_WithTheirSecretsInTheCredentialStore()
        {
            using (new TestHome())
            {
                // A fresh GUID in the id keeps this account apart from any credential entry
                // already in the store.
                string id = "Jive\\" + Guid.NewGuid().ToString("N");
                Assert.True(AccountsConfigManager.AddAccount(Jive(id, "first")));
                // Same UniqueId with a different password: AddAccount returns false instead of
                // overwriting the saved account.
                Assert.False(AccountsConfigManager.AddAccount(Jive(id, "other")));
                JiveAccountSettings update = Jive(id, "second");
                // Priority is set to 0 here and checked after the reload, to confirm that the
                // update reached the file and not just memory.
                update.Priority = 0;
                Assert.True(AccountsConfigManager.UpdateAccount(update));
                Assert.Contains(AccountsConfigManager.GetAccounts(), a => a.UniqueId == id);

                // A restart reads the file again; the password comes back from the credential store.
                var loaded = (JiveAccountSettings)AccountsUserSettingsXmlHandler.GetByPath(DefaultPath).Accounts.Single(a => a.UniqueId == id);
                Assert.Equal(0, loaded.Priority);
                Assert.Equal("second", ((BasicCredentialsInfo)loaded.Credentials).Password);
                // The new password must not appear anywhere in the file's text.
                Assert.DoesNotContain("second", File.ReadAllText(DefaultPath));

                Assert.True(AccountsConfigManager.RemoveAccount(loaded));
                Assert.DoesNotContain(AccountsUserSettingsXmlHandler.GetByPath(DefaultPath).Accounts, a => a.UniqueId == id);
                // The credential entry's key is the UniqueId, a backslash and the user name;
                // removing the account is expected to delete that entry.
                Assert.Null(Advapi32.ReadCred(id + "\\alice"));
            }
        }

        /// <summary>
        /// An edit written straight to the XML file, not made through the manager, must raise
        /// exactly one added, one modified and one deleted event.
        /// </summary>
        [Fact]
        public void OutsideEditOfTheFile_RaisesOneEventPerChangedAccount()
        {
            using (new TestHome())
            {
                // One random tag is shared by the three ids so the assertions pick out only this
                // test's accounts.
                string tag = Guid.NewGuid().ToString("N");
                AccountsConfigManager.AddAccount(new AccountSettings(AccountType.Facebook) { UniqueId = "m" + tag });
                AccountsConfigManager.AddAccount(new AccountSettings(AccountType.Facebook) { UniqueId = "d" + tag });
                var events = new List<string>();
                EventHandler<AccountSettingAddedEventArgs> added = (s, e) => events.Add("added " + e.Account.UniqueId);
                // The modified text includes LastChangeTicks, so the assertion checks that the new
                // value 5 was read from the file.
                EventHandler<AccountSettingModifiedEventArgs> modified = (s, e) => events.Add("modified " + e.NewAccount.UniqueId + " " + e.NewAccount.LastChangeTicks);
                EventHandler<AccountSettingDeletedEventArgs> deleted = (s, e) => events.Add("deleted " + e.Account.UniqueId);
                AccountsConfigManager.DetectedAccountAdded += added;
                AccountsConfigManager.DetectedAccountModified += modified;
                AccountsConfigManager.DetectedAccountDeleted += deleted;
                // The handlers are detached in finally because the events are static and would
                // otherwise keep firing into later tests.
                try
                {
                    XDocument file = XDocument.Load(DefaultPath);
                    XElement[] accounts = file.Root.Element("Accounts").Elements("Account").ToArray();
                    // Changing the m account, removing the d account and appending an a account
                    // gives one change of each kind in a single save.
                    accounts.Single(a => a.Element("UniqueId").Value == "m" + tag).Element("LastChangeTicks").Value = "5";
                    accounts.Single(a => a.Element("UniqueId").Value == "d" + tag).Remove();
                    file.Root.Element("Accounts").Add(new AccountSettings(AccountType.Twitter) { UniqueId = "a" + tag }.Serialize());
                    file.Save(DefaultPath);

                    // The file watcher finds the edit; a forced Refresh after it finds nothing more.
                    for (int i = 0; i < 50 && events.Count < 3; i++) Thread.Sleep(100);
                    // The loop above waits up to 50 × 100 ms (5 s) for the watcher's three events.
                    // A forced Refresh then runs, so any duplicate event from either source would
                    // push the count past three and fail the check.
                    AccountsConfigManager.Refresh();

                    // Sorting removes any dependence on the order in which events arrive; the
                    // expected array is already in sorted order.
                    Assert.Equal(new[] { "added a" + tag, "deleted d" + tag, "modified m" + tag + " 5" }, events.OrderBy(e => e));
                }
                finally
                {
                    AccountsConfigManager.DetectedAccountAdded -= added;
                    AccountsConfigManager.DetectedAccountModified -= modified;
                    AccountsConfigManager.DetectedAccountDeleted -= deleted;
                }
            }
        }

        /// <summary>
        /// The older user-settings and social-settings files must survive a failed save of the new
        /// file and be deleted once a save succeeds.
        /// </summary>
        [Fact]
        public void OldSettingsFiles_AreMigratedOnce_AndKeptWhenTheNewFileCannotBeSaved()
        {
            using (var home = new TestHome())
            {
                string oldUserSettings = Path.Combine(CommonUtilities.AppDataPath, "Solvatra-UserSettings.config");
                string oldSocialSettings = Path.Combine(CommonUtilities.AppDataPath, "SocialSettings.xml");
                // An account in the older format whose CredentialsDomain carries a service path;
                // the test later expects ServerAddress to be cut back to the site root.
                new XElement("UserSettings", new XElement("Account", new XElement("AccountName", "bob"),
                    new XElement("CustomProperties", new XElement("CredentialsDomain", "https://old.jive.test/__services"),
                        new XElement("LoginType", "Basic"), new XElement("AccountEnabled", "true")))).Save(oldUserSettings);
                // The Twitter data is stored as token and secret separated by a caret; the
                // migrated OAuth credentials are expected to take the part after the caret as
                // TokenSecret.
                SocialConfigurationManager.SetConfiguration("SocialProviderTwitterData", "token^secret");
                try
                {
                    // The new file's path is a folder, so it cannot be saved.
                    string folder = Path.Combine(home.Path, "AccountsSettings.config");
                    // A directory at the file's path makes every attempt to write the new file
                    // fail.
                    Directory.CreateDirectory(folder);
                    AccountsConfigManager.AccountsConfigFilePathForTesting = folder;
                    // With the save failing, no accounts come back and both old files remain, so
                    // the migration can run again later.
                    Assert.Empty(AccountsConfigManager.GetAccounts());
                    Assert.True(File.Exists(oldUserSettings) && File.Exists(oldSocialSettings));

                    // A writable path lets the same migration succeed on the next GetAccounts
                    // call.
                    AccountsConfigManager.AccountsConfigFilePathForTesting = Path.Combine(home.Path, "new.config");
                    AccountSettings[] accounts = AccountsConfigManager.GetAccounts();
                    // The migrated Twitter account comes before the Jive one in the result.
                    Assert.Equal(new[] { AccountType.Twitter, AccountType.Jive }, accounts.Select(a => a.AccountType).ToArray());
                    Assert.Equal("secret", ((OAuth10ACredentialsInfo)accounts[0].Credentials).TokenSecret);
                    var jive = (JiveAccountSettings)accounts[1];
                    Assert.Equal(new Uri("https://old.jive.test/"), jive.ServerAddress);
                    Assert.True(jive.Enabled && jive.Priority == 0 && jive.UserName == "bob");
                    // After a successful save both old files are gone, and the new file holds the
                    // two migrated accounts.
                    Assert.False(File.Exists(oldUserSettings) || File.Exists(oldSocialSettings));
                    Assert.Equal(2, AccountsUserSettingsXmlHandler.GetByPath(Path.Combine(home.Path, "new.config")).Accounts.Length);
                }
                finally
                {
                    // The old files are also deleted here, in case the migration failed before it
                    // could remove them.
                    AccountsConfigManager.AccountsConfigFilePathForTesting = null;
                    File.Delete(oldUserSettings);
                    File.Delete(oldSocialSettings);
                }
            }
        }

        /// <summary>
        /// Of the two old accounts, the second has a CredentialsDomain that is not an address. The
        /// readable one still migrates, but the old user-settings file is kept because one entry
        /// could not be read.
        /// </summary>
        [Fact]
        public void OldSettingsFileWithAnUnreadableAccount_IsKept_AndTheAccountsReadBeforeItMigrated()
        {
            using (var home = new TestHome())
            {
                string oldUserSettings = Path.Combine(CommonUtilities.AppDataPath, "Solvatra-UserSettings.config");
                string oldSocialSettings = Path.Combine(CommonUtilities.AppDataPath, "SocialSettings.xml");
                // Builds one old-format account per domain string, identical apart from that
                // domain.
                new XElement("UserSettings", new[] { "https://old.jive.test/__services", "not an address" }.Select(domain =>
                    new XElement("Account", new XElement("AccountName", "bob"), new XElement("CustomProperties",
                        new XElement("CredentialsDomain", domain), new XElement("LoginType", "Basic"), new XElement("AccountEnabled", "true"))))).Save(oldUserSettings);
                SocialConfigurationManager.SetConfiguration("SocialProviderTwitterData", "token^secret");
                try
                {
                    AccountsConfigManager.AccountsConfigFilePathForTesting = Path.Combine(home.Path, "new.config");
                    // Only the Twitter account and the readable Jive account come through; the
                    // unreadable entry is dropped.
                    Assert.Equal(new[] { AccountType.Twitter, AccountType.Jive }, AccountsConfigManager.GetAccounts().Select(a => a.AccountType).ToArray());
                    // The user-settings file stays for its unread entry, while the social settings
                    // file, fully migrated, is removed.
                    Assert.True(File.Exists(oldUserSettings));
                    Assert.False(File.Exists(oldSocialSettings));
                }
                finally
                {
                    AccountsConfigManager.AccountsConfigFilePathForTesting = null;
                    File.Delete(oldUserSettings);
                    File.Delete(oldSocialSettings);
                }
            }
        }

        /// <summary>
        /// The file holds an account of unknown type between two Twitter accounts. Reading it
        /// should keep the first account of each UniqueId and back up the original text.
        /// </summary>
        [Fact]
        public void AccountsFileWithABadAccount_IsBackedUp_AndTheFirstOfEachIdKept()
        {
            using (var home = new TestHome())
            {
                string path = Path.Combine(home.Path, "AccountsSettings.config");
                // Neither Twitter account sets UniqueId, and the test expects them to count as one
                // id. The first, with a null UserName, is kept and the one named second is
                // dropped.
                string text = new XElement("AccountsSettings", new XElement("Accounts",
                    new AccountSettings(AccountType.Twitter).Serialize(),
                    new XElement("Account", new XElement("AccountType", "Unknown")),
                    new AccountSettings(AccountType.Twitter) { UserName = "second" }.Serialize())).ToString();
                File.WriteAllText(path, text);
                Assert.Null(AccountsUserSettingsXmlHandler.GetByPath(path).Accounts.Single().UserName);
                // The backup sits at the same path with .invalid_backup appended and must hold
                // exactly the text written above.
                Assert.Equal(text, File.ReadAllText(path + ".invalid_backup"));
            }
        }

        /// <summary>
        /// Anonymous credentials written by Serialize must deserialize back as
        /// AnonymousCredentialsInfo, not be dropped or turned into another credentials type.
        /// </summary>
        [Fact]
        public void AccountWithAnonymousCredentials_IsReadBack()
        {
            using (var home = new TestHome())
            {
                string path = Path.Combine(home.Path, "AccountsSettings.config");
                new XElement("AccountsSettings", new XElement("Accounts",
                    new AccountSettings(AccountType.Twitter) { Credentials = new AnonymousCredentialsInfo() }.Serialize())).Save(path);
                Assert.IsType<AnonymousCredentialsInfo>(AccountsUserSettingsXmlHandler.GetByPath(path).Accounts.Single().Credentials);
            }
        }
    }
}
