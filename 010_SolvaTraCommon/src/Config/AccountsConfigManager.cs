/*
 * Keeps one in-memory, lazily loaded copy of the accounts settings file, read with
 * AccountsUserSettingsXmlHandler.GetByPath. Every public mutator changes that cached handler's
 * Accounts array, writes it back to disk through SaveConfig, and may raise the DetectedAccount
 * events. The static constructor also creates an AccountsConfigChangeNotifier on the same path and
 * forwards its Added, Modified and Deleted events through the same three handlers. Handlers
 * therefore hear about changes made here as well as changes the notifier reports. Setting
 * AccountsConfigFilePathForTesting tears down the notifier, drops the cache and rebuilds both
 * against the new path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SolvaTra.Common.Logging;
using Newtonsoft.Json;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Config.Notifications;
using System.Linq;

namespace SolvaTra.Common.Config
{
    public static class AccountsConfigManager
    {
        #region Static Properties

        /// <summary>
        /// Bare file name; GetAccountsConfigPath joins it to CommonUtils.AppDataPath unless a test
        /// path is set.
        /// </summary>
        private const string AccountsConfigFileName = "AccountsSettings.config";
        /// <summary>
        /// Cached settings handler; null means not loaded yet. GetAccountsConfig fills it, while
        /// SetAccountsConfig and the test-path setter replace or clear it under _syncObj.
        /// </summary>
        private static AccountsUserSettingsXmlHandler _accountsConfig;
        /// <summary>
        /// Notifier whose events are forwarded to the public events; left null when its constructor
        /// throws in InitializeWatcher.
        /// </summary>
        private static AccountsConfigChangeNotifier _watcher;
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The machine setting that turns off each account type that can be turned off.
        /// </summary>
        private static readonly Dictionary<AccountType, MachineSetting> _isProviderDisabledSettingMap = new Dictionary<AccountType, MachineSetting>
        {
            {AccountType.Producteev, MachineSetting.DisableProducteev},
            {AccountType.LinkedIn, MachineSetting.DisableLinkedIn},
            {AccountType.Twitter, MachineSetting.DisableTwitter},
            {AccountType.Facebook, MachineSetting.DisableFacebook},
        };
        /// <summary>
        /// Guards every write of _accountsConfig and the notifier teardown in the test-path setter.
        /// </summary>
        static readonly object _syncObj = new object();
        private static string _accountsConfigFilePathForTesting;
        #endregion

        #region Events
        public static event EventHandler<AccountSettingAddedEventArgs> DetectedAccountAdded;
        public static event EventHandler<AccountSettingModifiedEventArgs> DetectedAccountModified;
        public static event EventHandler<AccountSettingDeletedEventArgs> DetectedAccountDeleted;
        internal static void OnAccountAdded(object sender, AccountSettingAddedEventArgs eventArgs)
        {
            // Copying the delegate to a local means an unsubscribe on another thread between the
            // null check and the call cannot null it out. OnAccountModified and OnAccountDeleted
            // use the same pattern.
            var handler = DetectedAccountAdded;
            if (handler != null)
            {
                handler(sender, eventArgs);
            }
        }
        internal static void OnAccountModified(object sender, AccountSettingModifiedEventArgs args)
        {
            var handler = DetectedAccountModified;
            if (handler != null)
            {
                handler(sender, args);
            }
        }
        internal static void OnAccountDeleted(object sender, AccountSettingDeletedEventArgs args)
        {
            var handler = DetectedAccountDeleted;
            if (handler != null)
            {
                handler(sender, args);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Runs before the first member access, so the notifier exists before any account call; at
        /// that point the test path is still unset and the AppData path is watched.
        /// </summary>
        static AccountsConfigManager()
        {
            InitializeWatcher();
        }

        private static void InitializeWatcher()
        {
            // Any failure to create or subscribe the notifier is only logged, so class
            // initialization still succeeds.
            var path = GetAccountsConfigPath();
            try
            {
                _watcher = new AccountsConfigChangeNotifier(path);
                _watcher.AccountAdded += OnAccountAdded;
                _watcher.AccountDeleted += OnAccountDeleted;
                _watcher.AccountModified += OnAccountModified;
            }
            catch (Exception e)
            {
                _log.Warn("Failed to initialize configuration watcher", e);
            }
            _log.DebugFormat("config filename '{0}'", path);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This method makes sure that we have the latest window user settings configuration.
        /// </summary>
        public static void Refresh()
        {
            // test for new config.
            var configChanged = _watcher.CheckForNewConfig(1000);
            // A false result from the notifier's check with argument 1000 is only logged as a
            // warning; nothing is retried or thrown.
            if (!configChanged)
            {
                _log.Warn("Config change took more than a second.");
            }
        }

        public static AccountSettings[] GetAccounts()
        {
            // The first call reads the file into the cache; later calls reuse the cache and don't
            // reread the file.
            var config = GetAccountsConfig();
            return config.Accounts;
        }

        public static AccountSettings[] GetSupportedAccounts()
        {
            // Example: a Twitter account is dropped here when DisableTwitter is true, even though
            // it stays in GetAccounts.
            var supportedAccountTypes = GetSupportedAccountTypes();
            return GetAccounts()
                .Where(settings => supportedAccountTypes.Contains(settings.AccountType)).ToArray();
        }

        public static AccountType[] GetSupportedAccountTypes()
        {
            _log.DebugFormat("Supported Account Types: {0}",SolvaTraContext.Context.SupportedAccountTypes.Count());
            // AsSafe guards against a null type list; disabled types are filtered out through
            // _isProviderDisabledSettingMap, types without a disable setting are always kept.
            return SolvaTraContext.Context.SupportedAccountTypes.AsSafe().Where(provider =>
                                                                                 !_isProviderDisabledSettingMap.
                                                                                     ContainsKey(provider) ||
                                                                                 !ConfigManager.
                                                                                     IsSettingTrue(
                                                                                         _isProviderDisabledSettingMap
                                                                                             [provider])).ToArray();
        }

        /// <summary>
        /// This method will add an account to the accounts settings if it does not
        /// already exist in the settings.
        /// </summary>
        /// <param name="accountSettings">The AccountSettings instance to add, if 
        /// it does not already exist in the list.</param>
        /// <returns>True if the account did not already exist and was added
        /// to the list. False if the account already existed in the list.</returns>
        public static bool AddAccount(AccountSettings accountSettings)
        {
            // Duplicates are found with the == operator, so whatever equality AccountSettings
            // defines decides what counts as the same account; UpdateAccount, SetAccounts and
            // RemoveAccount match the same way.
            var config = GetAccountsConfig();
            if (config.Accounts.Any(account => account == accountSettings))
            {
                return false;
            }
            // The cache is updated first, then saved, then the Added event fires, so handlers run
            // after the file is written.
            var accountList = new List<AccountSettings>(config.Accounts) { accountSettings };
            config.Accounts = accountList.ToArray();
            SaveConfig(config);
            OnAccountAdded(typeof(AccountsConfigManager), new AccountSettingAddedEventArgs(accountSettings));
            return true;
        }

        public static bool UpdateAccount(AccountSettings accountSettings)
        {
            // Only updates an account that already exists and raises no event; when the account is
            // missing it returns false without saving.
            bool accountUpdated = false;
            var config = GetAccountsConfig();
            var existingAccount =
                config.Accounts.FirstOrDefault(account => account == accountSettings);
            if (existingAccount != null)
            {
                // When the caller passed the cached instance itself, its properties are already
                // current, so only the save is needed.
                if (!ReferenceEquals(accountSettings, existingAccount))
                {
                    existingAccount.SetAccountProperties(accountSettings);
                }
                SaveConfig(config);
                accountUpdated = true;
            }
            return accountUpdated;
        }

        /// <summary>
        /// This method will set all the accounts that exist in the settings to
        /// the given array.
        /// </summary>
        /// <param name="accountSettingsArray">The array of AccountSettings to set
        /// to the settings account list.</param>
        public static void SetAccounts(params AccountSettings[] accountSettingsArray)
        {
            var config = GetAccountsConfig();
            // A fresh copy is read from disk, separate from the cache, so each updated cached
            // entry can be compared with what is stored.
            var latestConfig = AccountsUserSettingsXmlHandler.GetByPath(GetAccountsConfigPath());
            var accountList = new List<AccountSettings>(config.Accounts);
            foreach (var accountSettings in accountSettingsArray)
            {
                var existingAccount =
                    config.Accounts.FirstOrDefault(account => account == accountSettings);

                if (existingAccount != null)
                {
                    if (!ReferenceEquals(accountSettings, existingAccount))
                    {
                        existingAccount.SetAccountProperties(accountSettings);
                    }
                    // The timestamp is set after copying the properties, so it overrides any
                    // LastChangeTicks that came with the input.
                    existingAccount.LastChangeTicks = DateTime.UtcNow.Ticks;

                    // First throws if the disk copy has no entry with this UniqueId. The Modified
                    // event fires only when AccountSettings.IsNewer returns true for the disk copy
                    // and the updated entry, in that order.
                    var latestVersion = latestConfig.Accounts.First(settings => settings.UniqueId == existingAccount.UniqueId);
                    if (AccountSettings.IsNewer(latestVersion, existingAccount))
                    {
                        OnAccountModified(typeof(AccountsConfigManager),
                                          new AccountSettingModifiedEventArgs(latestVersion, existingAccount));
                    }
                }
                else
                {
                    // Add the account if it does not already exist.
                    accountList.Add(accountSettings);
                }
            }
            // Accounts not found in the cache are appended here; this method raises no Added event
            // for them.
            config.Accounts = accountList.ToArray();

            SaveConfig(config);
        }

        /// <summary>
        /// This method performs an upsert on the account settings. It's not thread safe
        /// </summary>
        public static void SetAccount(AccountSettings accountSettings)
        {
            // The timestamp goes on the input before AddAccount, so a new account is stored with
            // it, and an existing one receives it through SetAccountProperties.
            accountSettings.LastChangeTicks = DateTime.UtcNow.Ticks;
            if (!AddAccount(accountSettings))
            {
                var config = GetAccountsConfig();
                // AddAccount just found a match in the same cached config, so First is expected to
                // succeed.
                var existingAccount = config.Accounts.First(account => account == accountSettings);
                if (!ReferenceEquals(existingAccount, accountSettings))
                {
                    existingAccount.SetAccountProperties(accountSettings);
                }
                var latestConfig = AccountsUserSettingsXmlHandler.GetByPath(GetAccountsConfigPath());
                var latestVersion = latestConfig.Accounts.First(settings => settings.UniqueId == existingAccount.UniqueId);
                // Here the Modified event is raised for every update and before SaveConfig, unlike
                // SetAccounts, which saves after its events.
                OnAccountModified(typeof(AccountsConfigManager),
                                  new AccountSettingModifiedEventArgs(latestVersion, existingAccount));
                SaveConfig(config);
            }
        }

        public static bool RemoveAccount(AccountSettings accountSettings)
        {
            var config = GetAccountsConfig();
            // Every entry equal to the argument is removed. When none matched, the lengths are
            // equal and the method returns false without saving.
            var accountList = config.Accounts.Where(account => accountSettings != account).ToArray();

            if (accountList.Length == config.Accounts.Length)
            {
                return false;
            }
            config.Accounts = accountList;

            // We don't want to leave the user's credentials lingering around.
            if (accountSettings.Credentials != null)
            {
                // The credentials deleted are those of the passed-in instance, not of the removed
                // stored entry.
                accountSettings.Credentials.DeleteCredentials();
            }

            SaveConfig(config);
            OnAccountDeleted(typeof(AccountsConfigManager), new AccountSettingDeletedEventArgs(accountSettings));
            return true;
        }

        public static void ClearAccounts()
        {
            // Empties the list and saves; no Deleted events are raised and no credentials are
            // deleted here.
            var config = GetAccountsConfig();
            config.Accounts = new AccountSettings[] {};
            SaveConfig(config);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// This method saves the given settings to disk.
        /// </summary>
        private static void SaveConfig(AccountsUserSettingsXmlHandler settings)
        {
            // Each save resolves the path again, so after the test path changes, saves go to the
            // new file.
            var path = GetAccountsConfigPath();
            settings.Save(path);
        }

        private static string GetAccountsConfigPath()
        {
            // Example: with the test path null or empty, the result is AppDataPath combined with
            // AccountsSettings.config; otherwise the test path is used as given.
            return AccountsConfigFilePathForTesting.IsNullOrEmpty() ? Path.Combine(CommonUtils.AppDataPath, AccountsConfigFileName) : AccountsConfigFilePathForTesting;
        }

        internal static void SetAccountsConfig(AccountsUserSettingsXmlHandler newConfig)
        {
            // Lets other code in this assembly replace the cache; the lock pairs with the locked
            // load in GetAccountsConfig.
            lock (_syncObj)
            {
                _accountsConfig = newConfig;
            }
        }

        private static AccountsUserSettingsXmlHandler GetAccountsConfig()
        {
            // Double-checked loading: the outer check skips the lock once the cache is filled, and
            // the inner check stops two threads that both saw null from loading twice.
            if (_accountsConfig == null)
            {
                lock (_syncObj)
                {
                    if (_accountsConfig == null)
                    {
                        _log.Debug("Read config to cache...");
                        _accountsConfig = AccountsUserSettingsXmlHandler.GetByPath(GetAccountsConfigPath());
                    }
                }
            }
            return _accountsConfig;
        }
        #endregion

        public static string AccountsConfigFilePathForTesting
        {
            get { return _accountsConfigFilePathForTesting; }
            // The field changes before the lock is taken. Inside the lock the old notifier is
            // unsubscribed, disposed and cleared along with the cache, so the next read loads from
            // the new path. The new notifier is created after the lock is released.
            set
            {
                _accountsConfigFilePathForTesting = value;
                lock (_syncObj)
                {
                    _watcher.AccountAdded -= OnAccountAdded;
                    _watcher.AccountDeleted -= OnAccountDeleted;
                    _watcher.AccountModified -= OnAccountModified;
                    _watcher.Dispose();
                    _watcher = null;
                    _accountsConfig = null;
                }
                InitializeWatcher();
            }
        }
    }
}
