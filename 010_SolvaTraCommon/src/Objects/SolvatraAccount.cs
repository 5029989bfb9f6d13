using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A configured account together with the provider instance serving it; keeps the file
    /// lists of the folders browsed through it.
    /// </summary>
    public class SolvatraAccount
    {
        private readonly Dictionary<string, List<SolvaTraFileMetadata>> _cachedFiles = new Dictionary<string, List<SolvaTraFileMetadata>>();

        public SolvatraAccount(ISolvaTraServiceProvider serviceProvider, AccountSettings settings)
        {
            ArgChecker.AssertArgNotNull(serviceProvider, "serviceProvider");
            ServiceProvider = serviceProvider;
            Settings = settings;
        }

        public ISolvaTraServiceProvider ServiceProvider { get; private set; }
        public AccountSettings Settings { get; private set; }

        public string AccountName
        {
            get { return ServiceProvider.AccountName ?? (Settings == null ? null : Settings.UserName); }
        }

        /// <summary>
        /// The files of the folder (the account root for null), read once from the provider.
        /// </summary>
        public List<SolvaTraFileMetadata> GetFilesList(SolvaTraFolder folder)
        {
            string key = folder == null ? string.Empty : folder.UniqueId;
            lock (_cachedFiles)
            {
                List<SolvaTraFileMetadata> files;
                if (!_cachedFiles.TryGetValue(key, out files))
                {
                    files = ServiceProvider.GetFilesList(folder) ?? new List<SolvaTraFileMetadata>();
                    _cachedFiles[key] = files;
                }

                return files;
            }
        }

        /// <summary>
        /// The cached metadata of the file with this address, or null.
        /// </summary>
        public SolvaTraFileMetadata GetDocumentMetaDataFromUri(string uri)
        {
            lock (_cachedFiles)
            {
                return _cachedFiles.Values.SelectMany(files => files).FirstOrDefault(file => file.Uri == uri);
            }
        }

        public void RemoveCachedFile(string folderId, string fileId)
        {
            lock (_cachedFiles)
            {
                List<SolvaTraFileMetadata> files;
                if (_cachedFiles.TryGetValue(folderId ?? string.Empty, out files))
                {
                    files.RemoveAll(file => file.UniqueId == fileId);
                }
            }
        }

        public override string ToString()
        {
            return AccountName;
        }
    }

    /// <summary>
    /// The accounts of the registered providers, each with the settings that define it.
    /// </summary>
    public class Accounts
    {
        private readonly Dictionary<string, SolvatraAccount> _accounts = new Dictionary<string, SolvatraAccount>();

        /// <summary>
        /// One account per registered provider (the same instance on every call while the
        /// provider stays registered).
        /// </summary>
        public List<SolvatraAccount> GetAllAccounts()
        {
            AccountSettings[] settings = AccountsConfigManager.GetAccounts();
            var result = new List<SolvatraAccount>();
            lock (_accounts)
            {
                foreach (ISolvaTraServiceProvider provider in ServiceProviderFactory.GetAllProviderInstances())
                {
                    SolvatraAccount account;
                    if (!_accounts.TryGetValue(provider.UniqueId, out account) || account.ServiceProvider != provider)
                    {
                        account = new SolvatraAccount(provider, settings.FirstOrDefault(provider.IsDefinedBySettings));
                        _accounts[provider.UniqueId] = account;
                    }

                    result.Add(account);
                }
            }

            return result;
        }
    }
}
