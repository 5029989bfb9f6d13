using System;
using System.IO;
using IxriVia;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace SolvaTra.Tests
{
    /// <summary>
    /// A Google Docs account saved in the accounts file (its password in the credential store)
    /// signs in when the add-in starts, unless its type is one the add-in does not support, and
    /// goes with its removal from the file.
    /// </summary>
    [Collection("Environment")]
    public class AddinStartupTests
    {
        [Fact]
        public void SavedAccountHasItsProviderAfterTheAddinStarts()
        {
            using (var store = new GDataStore())
            {
                store.AddAccount("ann@example.com");
                Func<AccountType, AccountSettings> saved = type => new AccountSettings(type)
                {
                    UniqueId = "saved-" + Guid.NewGuid().ToString("N"), UserName = "ann@example.com", ServiceProvider = "GoogleDocs",
                    Credentials = new BasicCredentialsInfo { UserName = "ann@example.com", Password = "pw" }
                };
                // The add-in's context supports Jive accounts only: the Twitter one stays signed out.
                AccountSettings settings = saved(AccountType.Jive), twitter = saved(AccountType.Twitter);
                var module = new IxriViaModule();
                try
                {
                    Assert.True(AccountsConfigManager.AddAccount(settings) && AccountsConfigManager.AddAccount(twitter));
                    Assert.Null(ServiceProviderFactory.GetProviderInstance(settings));

                    AddinHost.Load(module, new Word.Application());

                    Assert.Null(ServiceProviderFactory.GetProviderInstance(twitter));
                    ISolvaTraServiceProvider docs = ServiceProviderFactory.GetProviderInstance(settings);
                    Assert.Equal("Google Docs Storage", docs.ProviderName);
                    Assert.Equal("ann@example.com", docs.AccountName);
                    Assert.True(AccountsConfigManager.RemoveAccount(settings));
                    Assert.Null(ServiceProviderFactory.GetProviderInstance(settings));
                }
                finally
                {
                    module.OnBeginShutdown();
                    AccountsConfigManager.RemoveAccount(settings);
                    AccountsConfigManager.RemoveAccount(twitter);
                }
            }
        }
    }
}
