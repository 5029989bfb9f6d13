namespace Solvatra.Providers.ServiceProviders.VelnoDor.Properties {
    /// <summary>
    /// The provider's settings (user scope, so the host's .config or the user can set them):
    /// the VelnoDor service URL and OAuth consumer, call timeout (ms) and polling intervals.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ServiceUrl {
            get { return ((string)(this["ServiceUrl"])); }
            set { this["ServiceUrl"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConsumerKey {
            get { return ((string)(this["ConsumerKey"])); }
            set { this["ConsumerKey"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConsumerSecret {
            get { return ((string)(this["ConsumerSecret"])); }
            set { this["ConsumerSecret"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100000")]
        public int RequestTimeout {
            get { return ((int)(this["RequestTimeout"])); }
            set { this["RequestTimeout"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:30")]
        public global::System.TimeSpan SubscribersUpdateInterval {
            get { return ((global::System.TimeSpan)(this["SubscribersUpdateInterval"])); }
            set { this["SubscribersUpdateInterval"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:02:00")]
        public global::System.TimeSpan LockDuration {
            get { return ((global::System.TimeSpan)(this["LockDuration"])); }
            set { this["LockDuration"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:30")]
        public global::System.TimeSpan CheckEditorsInterval {
            get { return ((global::System.TimeSpan)(this["CheckEditorsInterval"])); }
            set { this["CheckEditorsInterval"] = value; }
        }
    }
}

namespace Solvatra.Providers.ServiceProviders.VelnoDor {
    /// <summary>
    /// The co-editing intervals of VelnoDorLockManager: how long a shared lock lasts (it is
    /// renewed at half that interval, before it runs out) and how often the editors are polled.
    /// </summary>
    internal static class Settings {
        public static System.TimeSpan LockDuration { get { return Properties.Settings.Default.LockDuration; } }
        public static System.TimeSpan CheckEditorsInterval { get { return Properties.Settings.Default.CheckEditorsInterval; } }
    }
}
