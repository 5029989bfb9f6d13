using SolvaTra.Common.Config.Account;

namespace SolvaTra.Common.Config
{
    public static partial class ConfigManager
    {
        /// <summary>
        /// Adds the account, or replaces the stored account with the same identity.
        /// </summary>
        public static void SetAccount(AccountSettings accountSettings)
        {
            AccountsConfigManager.SetAccount(accountSettings);
        }
    }
}
