using System.Configuration;
using System.IO;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Properties
{
    /// <summary>
    /// The library's application settings (overridable in the host's configuration file).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// While this file exists the offline monitor keeps every server offline. A relative name
        /// lies in the application data folder.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("OfflineModeForcedOn.flag")]
        public string OfflineModeForcedOnFlagFileName
        {
            get { return Path.Combine(CommonUtils.AppDataPath, (string)this["OfflineModeForcedOnFlagFileName"]); }
        }
    }
}
