/*
 * Carries one flag, set once in the constructor and read-only afterwards. GetArgsString formats it
 * as, for example, "Disable: True".
 */
namespace SolvaTra.Common.Context.Events
{
    public sealed class DisableNotificationMailBrowserSettingChangedEventArgs : SolvaTraContextEventArgs
    {
        public bool DisableNotificationMailBrowser
        {
            get;
            private set;
        }

        public DisableNotificationMailBrowserSettingChangedEventArgs(bool disableNotificationMailBrowser)
        {
            this.DisableNotificationMailBrowser = disableNotificationMailBrowser;
        }

        protected override string GetArgsString()
        {
            return "Disable: " + DisableNotificationMailBrowser;
        }
    }
}
