/*
 * Event data for an account whose reloaded settings are newer. OldAccount is the current instance,
 * and NewAccount is the one read from the file. Neither may be null.
 */
using System;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Notifications
{
    public sealed class AccountSettingModifiedEventArgs : EventArgs
    {
        public AccountSettingModifiedEventArgs(AccountSettings oldAccount, AccountSettings updatedAccount)
        {
            ArgChecker.AssertArgNotNull(oldAccount, "oldAccount");
            ArgChecker.AssertArgNotNull(updatedAccount, "updatedAccount");

            OldAccount = oldAccount;
            NewAccount = updatedAccount;
        }

        public AccountSettings OldAccount { get; private set; }
        public AccountSettings NewAccount { get; private set; }
    }
}
