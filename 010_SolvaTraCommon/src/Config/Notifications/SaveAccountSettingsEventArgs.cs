/*
 * Event data carrying the JiveAccountSettings to save. Unlike the account event args, a null value
 * is not rejected.
 */
using System;
using SolvaTra.Common.Config.Account;

namespace SolvaTra.Common.Config.Notifications
{
    public class SaveAccountSettingsEventArgs : EventArgs
    {
        public SaveAccountSettingsEventArgs(JiveAccountSettings accountSettings)
        {
            AccountSettings = accountSettings;
        }

        public JiveAccountSettings AccountSettings { get; private set; }
    }
}
