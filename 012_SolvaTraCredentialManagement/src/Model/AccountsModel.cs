/*
 * Builds the ordered list of account models for credential management from AccountsConfigManager,
 * keeping only account types reported as supported when the model is constructed. UpdateAccounts
 * builds a fresh array on each call, copies each earlier account's status across by UniqueId,
 * swaps the array in and then raises ModalChanged so listeners re-read Accounts. The constructor
 * runs UpdateAccounts once, before any handler can be attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.CredentialManagement.Model
{
    internal class AccountsModel
    {
        #region Private static fields

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Private fields

        /// <summary>
        /// All the accounts.
        /// </summary>
        private AccountModel[] _accounts;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountsModel"/> class.
        /// </summary>
        public AccountsModel()
        {
            // Supported types must be set before UpdateAccounts, which filters on them.
            SupportedAccountsTypes = AccountsConfigManager.GetSupportedAccountTypes();
            _log.DebugFormat("Supported Account Types after filter: {0}", SupportedAccountsTypes.Count());
            UpdateAccounts();
        }

        /// <summary>
        /// Updates the accounts from the <see cref="AccountsConfigManager"/>
        /// </summary>
        public void UpdateAccounts()
        {
            List<AccountModel> accounts = new List<AccountModel>();
            var rawAccounts = AccountsConfigManager.GetAccounts();

            // Add the enabled Jive Accounts to the accounts first
            foreach (var jiveSettings in rawAccounts.OfType<JiveAccountSettings>().Where(settings => settings.Enabled).OrderBy(settings => settings.Priority))
            {
                accounts.Add(new AccountModel(jiveSettings));
            }

            // Add the Producteev Accounts to the accounts next
            foreach (var settings in rawAccounts.Where(settings => settings.AccountType == AccountType.Producteev))
            {
                if (SupportedAccountsTypes.Contains(settings.AccountType))
                {
                    accounts.Add(new AccountModel(settings));
                }
            }
            foreach (var settings in rawAccounts.Where(settings => settings.AccountType != AccountType.Jive && settings.AccountType != AccountType.Producteev))
            {
                if (SupportedAccountsTypes.Contains(settings.AccountType))
                {
                    accounts.Add(new AccountModel(settings));
                }
            }

            // Disabled Jive accounts always go last, in configuration order, with no
            // supported-type check.
            foreach (var jiveSettings in rawAccounts.OfType<JiveAccountSettings>().Where(settings => !settings.Enabled))
            {
                accounts.Add(new AccountModel(jiveSettings));
            }

            // On the first call from the constructor there is nothing to carry over, so every
            // model keeps the default status Connecting.
            if (_accounts != null)
            {
                // ToDictionary throws if two earlier models share a UniqueId.
                var accountStatusesLookup = _accounts.ToDictionary(model => model.Account.UniqueId, model => model.AccountStatus);
                foreach (var account in accounts)
                {
                    AccountStatus status;
                    if (accountStatusesLookup.TryGetValue(account.Account.UniqueId, out status))
                    {
                        var jiveAccountSettings = account.Account as JiveAccountSettings;
                        // A Disabled status only comes from a Jive account that was disabled. If
                        // that account is now enabled, copying Disabled would leave it stuck, so
                        // it restarts as Connecting. For example, Disabled then re-enabled gives
                        // Connecting, while Disabled and still disabled keeps Disabled.
                        if (status == AccountStatus.Disabled && (jiveAccountSettings == null || jiveAccountSettings.Enabled))
                        {
                            account.AccountStatus = AccountStatus.Connecting;
                        }
                        else
                        {
                            // Setting the status raises StatusChanged on that model.
                            account.AccountStatus = status;
                        }
                    }
                }
            }

            // The array is replaced, not changed in place, so a reference a caller already holds
            // stays a consistent snapshot.
            _accounts = accounts.ToArray();
            OnModalChanged();
        }

        /// <summary>
        /// Gets the accounts.
        /// </summary>
        /// <value>The accounts.</value>
        public IEnumerable<AccountModel> Accounts
        {
            get { return _accounts; }
        }

        /// <summary>
        /// Gets the supported accounts types.
        /// </summary>
        public IEnumerable<AccountType> SupportedAccountsTypes { get; private set; }

        /// <summary>
        /// Occurs when [modal changed].
        /// </summary>
        public event Action ModalChanged;

        /// <summary>
        /// Called when accounts have changed (i.e. added or removed)
        /// </summary>
        private void OnModalChanged()
        {
            var handler = ModalChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
