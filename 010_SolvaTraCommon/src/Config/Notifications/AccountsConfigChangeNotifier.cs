/*
 * Turns changes to the accounts configuration file into Added, Modified and Deleted events for
 * individual accounts. A ConfigChangeNotifier watches the file and raises ConfigurationChanged.
 * The handler re-reads the file, compares it with AccountsConfigManager's current accounts, stores
 * the new configuration if anything differs, and then raises one event per changed account.
 * CheckForNewConfig forces such a pass and blocks until it completes or the timeout expires,
 * coordinating through a manual-reset event that the handler sets after every pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Notifications
{
    internal class AccountsConfigChangeNotifier : IDisposable
    {
        private readonly ConfigChangeNotifier _notifier;
        private readonly string _configFilePath;
        /// <summary>
        /// The handler's finally block sets this after each pass, whether the pass succeeded or
        /// failed. CheckForNewConfig clears it before triggering a pass.
        /// </summary>
        private readonly ManualResetEvent _findDiffComplete = new ManualResetEvent(false);

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AccountsConfigChangeNotifier(string configFilePath)
        {
            ArgChecker.AssertArgNotNullOrEmpty(configFilePath, "configFilePath");

            _configFilePath = configFilePath;

            _notifier = new ConfigChangeNotifier(configFilePath);
            _notifier.ConfigurationChanged += OnConfigChanged;
        }

        /// <summary>
        /// Returns true if a pass finished within timeout milliseconds, and Timeout.Infinite waits
        /// without limit. Any pass sets the event, so one started by a file change can also end the
        /// wait.
        /// </summary>
        public bool CheckForNewConfig(int timeout)
        {
            _findDiffComplete.Reset();

            _notifier.CheckForNewConfig();

            return _findDiffComplete.WaitOne(timeout);
        }

        public event EventHandler<AccountSettingDeletedEventArgs> AccountDeleted;
        public event EventHandler<AccountSettingModifiedEventArgs> AccountModified;
        public event EventHandler<AccountSettingAddedEventArgs> AccountAdded;

        private void OnAccountDeleted(AccountSettingDeletedEventArgs e)
        {
            var evt = AccountDeleted;

            if (evt != null)
            {
                evt(this, e);
            }
        }

        private void OnAccountModified(AccountSettingModifiedEventArgs e)
        {
            var evt = AccountModified;

            if (evt != null)
            {
                evt(this, e);
            }
        }

        private void OnAccountAdded(AccountSettingAddedEventArgs e)
        {
            var evt = AccountAdded;

            if (evt != null)
            {
                evt(this, e);
            }
        }

        /// <summary>
        /// Runs on the notifier's timer thread. Exceptions from the diff or from event handlers are
        /// logged and not rethrown.
        /// </summary>
        private void OnConfigChanged(object state, ConfigurationChangedEventArgs configurationChangedEventArgs)
        {
            try
            {
                using (var odc = new ODC("ConfigurationFindDiffs"))
                {
                    FindDiffs();
                    odc.Successful = true;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed getting configuration diffs.", ex);
            }
            finally
            {
                _findDiffComplete.Set();
            }
        }

        /// <summary>
        /// Every current account starts out marked Deleted. Each account in the new file that
        /// equals an existing one becomes Modified if IsNewer says so; otherwise it becomes
        /// Unchanged and its slot in the new list is replaced by the existing instance, so
        /// unchanged accounts keep their identity. Accounts with no match become Added. For
        /// example, old {A, B} and new {B', C} with B' not newer gives A Deleted, B Unchanged (B
        /// reused) and C Added.
        /// </summary>
        private void FindDiffs()
        {
            var newConfig = AccountsUserSettingsXmlHandler.GetByPath(_configFilePath);

            var oldAccounts = AccountsConfigManager.GetAccounts();

            var changedAccounts = new Dictionary<AccountSettings, AccountChange>();

            foreach (AccountSettings account in oldAccounts)
            {
                changedAccounts.Add(account, AccountChange.Deleted);
            }

            // count tracks the position of newAccount in newConfig.Accounts so its slot can be
            // replaced.
            var count = 0;

            foreach (AccountSettings newAccount in newConfig.Accounts)
            {
                if (changedAccounts.ContainsKey(newAccount))
                {
                    var oldAccount = oldAccounts.First(account => account == newAccount);
                    if (AccountSettings.IsNewer(oldAccount, newAccount))
                    {
                        // Assigning through an existing key only changes the value, so the key
                        // stays the old instance.
                        changedAccounts[newAccount] = AccountChange.Modified;
                    }
                    else
                    {
                        changedAccounts[newAccount] = AccountChange.Unchanged;
                        newConfig.Accounts[count] = oldAccount;
                    }
                }
                else
                {
                    changedAccounts[newAccount] = AccountChange.Added;
                }

                count++;
            }

            // The new configuration is stored only if some account changed, and SetAccountsConfig
            // runs before any event is raised.
            if (changedAccounts.Any(pair => pair.Value != AccountChange.Unchanged))
            {
                AccountsConfigManager.SetAccountsConfig(newConfig);

                foreach (var pair in changedAccounts.Where(pair => pair.Value != AccountChange.Unchanged))
                {
                    switch (pair.Value)
                    {
                        case AccountChange.Deleted:
                            _log.InfoFormat("Notifying account {0}-{1} deleted", pair.Key.UniqueId, pair.Key.UserName);
                            OnAccountDeleted(new AccountSettingDeletedEventArgs(pair.Key));
                            break;
                        case AccountChange.Modified:
                            _log.InfoFormat("Notifying account {0}-{1} modified", pair.Key.UniqueId, pair.Key.UserName);
                            var oldAccount = pair.Key;
                            // Finds the instance from the new file that equals the old key, to
                            // pass as NewAccount.
                            var updatedAccount =
                                newConfig.Accounts.First(
                                    newAccount => oldAccount == newAccount);

                            OnAccountModified(new AccountSettingModifiedEventArgs(oldAccount, updatedAccount));
                            break;
                        case AccountChange.Added:
                            _log.InfoFormat("Notifying account {0}-{1} added", pair.Key.UniqueId, pair.Key.UserName);
                            // For added accounts, the key is the instance read from the new file.
                            OnAccountAdded(new AccountSettingAddedEventArgs(pair.Key));
                            break;
                        default:
                            _log.Warn("Unknown account change: " + pair.Value);
                            break;
                    }
                }
            }

            _log.Info("finished processing");
        }

        public void Dispose()
        {
            _notifier.Dispose();
        }
    }
}
