/*
 * Event data for a current account that is missing from the reloaded configuration. The
 * constructor rejects a null account.
 */
using System;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Notifications
{
    public class AccountSettingDeletedEventArgs : EventArgs
    {
        public AccountSettingDeletedEventArgs(AccountSettings account)
        {
            ArgChecker.AssertArgNotNull(account, "account");

            this.Account = account;
        }

        public AccountSettings Account { get; private set; }
    }
}
