/*
 * Adds a Google Sites account against a GDataStore that holds an account with the same
 * credentials. The test checks that the factory lists the new provider among Google Sites
 * instances, then creates a site and reads it back as the only workspace. Disposing the store at
 * the end of the using block ends its use for this test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Objects;
using SolvaTra.ServiceProviders;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class GoogleSitesTests
    {
        [Fact]
        public void SitesAccountCreatesAndListsSitesInTheStore()
        {
            using (var store = new GDataStore())
            {
                store.AddAccount("bob@example.com", "secret");
                // A fresh UniqueId on each run keeps this account apart from any account that
                // other runs have saved.
                var settings = new AccountSettings(AccountType.Jive) { UniqueId = "sites-" + Guid.NewGuid().ToString("N"), UserName = "bob@example.com", ServiceProvider = "GoogleSites" };
                var sites = AbstractServiceProvider.AddAccount(settings, new NetworkCredential("bob@example.com", "secret"));
                Assert.Contains(sites, ServiceProviderFactory.GetAllProviderInstances("Google Sites"));

                SolvaTraWorkspace created = sites.CreateWorkspace("Team");
                Assert.Equal("Team", created.Name);
                // Single shows that the created site is the only workspace the store lists, and
                // the site comes back with a URI.
                SolvaTraWorkspace listed = sites.GetWorkspaceList().Single();
                Assert.Equal("Team", listed.Name);
                Assert.False(string.IsNullOrEmpty(listed.Uri));
            }
        }
    }
}
