/*
 * Checks that GoogleContactProvider reads contacts and groups from a local GData store, keeps them
 * cached, and after the refresh time merges in only what changed since the last fetch. Each test
 * creates a fresh account in a GDataStore and inserts entries through a ContactsService that uses
 * the same user and password. It then reads those entries back through the provider. Partway
 * through, each test sets the AutoUpdateSyncDataTimeInMin setting to "0" to force a refresh, and
 * its finally block resets that setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using SolvaTra.Common.Config;
using SolvaTra.Common.Objects;
using SolvaTra.Contacts.ContactProviders;
using Xunit;

namespace SolvaTra.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, so the shared refresh setting
    /// these tests change is never read by a test running in parallel.
    /// </summary>
    [Collection("Environment")]
    public class GoogleContactsTests
    {
        [Fact]
        public void GoogleContacts_AreFetchedOnce_KeptInTheCache_AndOnlyTheirChangesFetchedAfterTheRefreshTime()
        {
            using (var store = new GDataStore())
            {
                // A random user name per run gives an account with no entries yet, so the asserted
                // lists hold only what this test inserts.
                string user = Guid.NewGuid().ToString("N") + "@example.com";
                store.AddAccount(user);
                var service = new ContactsService { Credentials = new GDataCredentials(user, "pw") };
                // Inserts an entry into the contacts or groups feed given as the first argument;
                // groups are inserted as ContactEntry too, with no mail.
                Action<string, string, string> add = (feed, name, mail) =>
                {
                    var entry = new ContactEntry { Title = new AtomTextConstruct(AtomTextConstructElementType.Title, name) };
                    // The rel suffix is what the provider maps to SolvaTraEmailType: Bob's "work"
                    // comes back as Work, Carl's "home" as Home.
                    if (mail != null) entry.Emails.Add(new EMail { Address = mail, Rel = "http://schemas.google.com/g/2005#" + (name == "Bob" ? "work" : "home") });
                    service.Insert(new Uri(feed), entry);
                };
                string contacts = ContactsQuery.CreateContactsUri("default"), groups = GroupsQuery.CreateGroupsUri("default");
                add(contacts, "Bob", "bob@x.test");
                add(contacts, "Carl", "carl@x.test");
                add(groups, "Friends", null);
                try
                {
                    // The contacts dialog asks asynchronously; the answer comes on a worker thread.
                    var provider = new GoogleContactProvider(new NetworkCredential(user, "pw"));
                    // GetContactsCompleted is raised on a worker thread, so the handler stores the
                    // list and signals, and the test thread waits at most 10 seconds instead of
                    // hanging.
                    var done = new ManualResetEvent(false);
                    List<SolvaTraContact> got = null;
                    provider.GetContactsCompleted += (s, e) => { got = e.Contacts; done.Set(); };
                    provider.GetContactsAsync(1);
                    Assert.True(done.WaitOne(10000));
                    // Assert.Equal compares the sequences in order, so the provider must return
                    // Bob before Carl.
                    Assert.Equal(new[] { "Bob bob@x.test Work", "Carl carl@x.test Home" }, got.Select(c => c.Name + " " + c.Emails[0].Address + " " + c.Emails[0].SolvaTraEmailType));
                    Assert.Equal(new[] { "Friends" }, provider.GetContactGroups().Select(g => g.Title));

                    // Within the refresh time (240 minutes) the lists come from the cache, also in a later run.
                    add(contacts, "Dan", "dan@x.test");
                    add(groups, "Family", null);
                    // A new provider instance still returns 2 contacts and 1 group, although Dan
                    // and Family are already in the store.
                    var later = new GoogleContactProvider(new NetworkCredential(user, "pw"));
                    Assert.Equal(2, later.GetContacts().Count);
                    Assert.Single(later.GetContactGroups());

                    // Once it has passed, the changes since the last fetch are merged in.
                    ConfigManager.SetSetting(ConfigManager.SettingName.AutoUpdateSyncDataTimeInMin, "0");
                    // Sleeping just over a second puts time between the last fetch and the next
                    // read, so the elapsed time is past the zero-minute limit.
                    Thread.Sleep(1100);
                    // Sorting makes the check independent of the order in which merged entries are
                    // appended.
                    Assert.Equal(new[] { "Bob", "Carl", "Dan" }, later.GetContacts().Select(c => c.Name).OrderBy(n => n));
                    Assert.Equal(new[] { "Family", "Friends" }, later.GetContactGroups().Select(g => g.Title).OrderBy(n => n));
                }
                finally
                {
                    // Runs even when an assertion fails, so later tests don't start with a zero
                    // refresh time.
                    ConfigManager.SetSetting(ConfigManager.SettingName.AutoUpdateSyncDataTimeInMin, null);
                }
            }
        }

        [Fact]
        public void GoogleContactChanges_MergeIntoAGroupsListOnlyItsMembers_AndNoEntriesDeletedSinceTheLastFetch()
        {
            using (var store = new GDataStore())
            {
                string user = Guid.NewGuid().ToString("N") + "@example.com";
                store.AddAccount(user);
                var service = new ContactsService { Credentials = new GDataCredentials(user, "pw") };
                string contacts = ContactsQuery.CreateContactsUri("default"), groups = GroupsQuery.CreateGroupsUri("default");
                // Same helper as above, but it can link the entry to a group href and mark it
                // Deleted, which is how the store reports a removal.
                Action<string, string, string, bool> add = (feed, name, group, deleted) =>
                {
                    var entry = new ContactEntry { Title = new AtomTextConstruct(AtomTextConstructElementType.Title, name), Deleted = deleted };
                    if (group != null) entry.GroupMembership.Add(new GroupMembership { HRef = group });
                    service.Insert(new Uri(feed), entry);
                };
                add(groups, "Friends", null, false);
                try
                {
                    var provider = new GoogleContactProvider(new NetworkCredential(user, "pw"));
                    // The only group, read before any contact exists, so its Id can be used as the
                    // membership href below.
                    SolvaTraContactsGroup friends = provider.GetContactGroups().Single();
                    add(contacts, "Bob", friends.Id, false);
                    Assert.Equal(new[] { "Bob" }, provider.GetContacts(friends).Select(c => c.Name));
                    // Bob was inserted after the groups were fetched; both the group list and the
                    // full list show him.
                    Assert.Equal(new[] { "Bob" }, provider.GetContacts().Select(c => c.Name));

                    // Dan is no friend; Eve and the Old group were made and deleted since the last fetch.
                    add(contacts, "Dan", null, false);
                    // Eve belongs to Friends but is marked deleted, so the merge must not add her
                    // to the Friends list.
                    add(contacts, "Eve", friends.Id, true);
                    add(groups, "Old", null, true);
                    ConfigManager.SetSetting(ConfigManager.SettingName.AutoUpdateSyncDataTimeInMin, "0");
                    Thread.Sleep(1100);
                    // After the refresh, Friends still holds only Bob: Dan has no membership and
                    // Eve is deleted.
                    Assert.Equal(new[] { "Bob" }, provider.GetContacts(friends).Select(c => c.Name));
                    Assert.Equal(new[] { "Bob", "Dan" }, provider.GetContacts().Select(c => c.Name).OrderBy(n => n));
                    // The deleted Old group is left out of the merged group list.
                    Assert.Equal(new[] { "Friends" }, provider.GetContactGroups().Select(g => g.Title));
                }
                finally
                {
                    ConfigManager.SetSetting(ConfigManager.SettingName.AutoUpdateSyncDataTimeInMin, null);
                }
            }
        }
    }
}
