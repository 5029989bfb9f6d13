/*
 * Event data for an account that appears in the reloaded configuration but not in the current
 * settings. The constructor rejects a null account.
 */
using System;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Notifications
{
    public class AccountSettingAddedEventArgs : EventArgs
    {
        public AccountSettingAddedEventArgs(AccountSettings account)
        {
            ArgChecker.AssertArgNotNull(account, "account");

            this.Account = account;
        }

        public AccountSettings Account { get; private set; }
    }
}
