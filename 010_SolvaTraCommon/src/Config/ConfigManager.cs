using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config
{
    /// <summary>
    /// The user's settings, kept by name in UserSettings.config under the application data
    /// folder; named custom configuration files beside it; machine settings from the registry
    /// (HKCU, then HKLM, under CommonUtils.VendorRegistryKey); the product's global configuration.
    /// </summary>
    public static partial class ConfigManager
    {
        private const string SettingsFileName = "UserSettings.config";
        private const string RootElement = "Settings";
        private const string SettingElement = "Setting";
        private const string NameAttribute = "Name";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object _syncRoot = new object();
        private static readonly Lazy<GlobalConfigurationManager> _globalConfiguration = new Lazy<GlobalConfigurationManager>(GlobalConfigurationManager.Load);

        private static Dictionary<string, string> _settings;
        private static DateTime _settingsFileTime;

        /// <summary>
        /// The product-wide configuration shipped beside the add-in.
        /// </summary>
        public static GlobalConfigurationManager GlobalConfiguration
        {
            get { return _globalConfiguration.Value; }
        }

        private static string SettingsFilePath
        {
            get { return Path.Combine(CommonUtils.AppDataPath, SettingsFileName); }
        }

        /// <summary>
        /// The stored value, or null when the setting was never set.
        /// </summary>
        public static string GetSetting(SettingName name)
        {
            lock (_syncRoot)
            {
                return LoadSettings().GetValue(name.ToString());
            }
        }

        /// <summary>
        /// Stores the value (null removes the setting) and writes the settings file.
        /// </summary>
        public static void SetSetting(SettingName name, string value)
        {
            lock (_syncRoot)
            {
                Dictionary<string, string> settings = LoadSettings();
                if (value == null)
                    settings.Remove(name.ToString());
                else
                    settings[name.ToString()] = value;

                var root = new XElement(RootElement,
                    settings.Select(pair => new XElement(SettingElement, new XAttribute(NameAttribute, pair.Key), pair.Value)));
                new XDocument(root).Save(SettingsFilePath);
                _settingsFileTime = File.GetLastWriteTimeUtc(SettingsFilePath);
            }
        }

        public static bool IsSettingTrue(SettingName name, bool defaultValue = false)
        {
            return ParseBool(GetSetting(name), defaultValue);
        }

        /// <summary>
        /// A machine setting: a DWORD (non-zero is true) or a text value ("true"/"1").
        /// </summary>
        public static bool IsSettingTrue(MachineSetting setting, bool defaultValue = false)
        {
            object value;
            try
            {
                value = RegistryUtils.TryGetValue<object>(CommonUtils.VendorRegistryKey, setting.ToString());
            }
            catch (Exception ex)
            {
                _log.Warn("Cannot read machine setting " + setting, ex);
                return defaultValue;
            }

            if (value is int)
                return (int)value != 0;
            if (value is long)
                return (long)value != 0;
            return ParseBool(value as string, defaultValue);
        }

        /// <summary>
        /// Licence checks always apply: nothing in this build switches them off.
        /// </summary>
        public static bool IgnoreLicensing()
        {
            return false;
        }

        /// <summary>
        /// The proxy set by the UseProxy, ProxyServer and ProxyPort settings (with the user and
        /// encrypted password of ProxyRequireAuthentication), or null for none.
        /// </summary>
        public static WebProxy GetProxy()
        {
            string server = GetSetting(SettingName.ProxyServer);
            int port;
            if (!IsSettingTrue(SettingName.UseProxy) || string.IsNullOrEmpty(server)
                || !int.TryParse(GetSetting(SettingName.ProxyPort), NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                return null;
            }

            return new ProxyConfiguration(true, server, port)
            {
                RequireAuthentication = IsSettingTrue(SettingName.ProxyRequireAuthentication),
                User = GetSetting(SettingName.ProxyUser),
                EncryptedPassword = GetSetting(SettingName.ProxyPassword)
            }.GetWebProxyObject();
        }

        /// <summary>
        /// The text of a named configuration file in the application data folder, or null.
        /// </summary>
        public static string GetCustomConfiguration(string name)
        {
            string path = Path.Combine(CommonUtils.AppDataPath, name);
            lock (_syncRoot)
            {
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
        }

        public static void SetCustomConfiguration(string name, string text)
        {
            string path = Path.Combine(CommonUtils.AppDataPath, name);
            lock (_syncRoot)
            {
                File.WriteAllText(path, text ?? string.Empty);
            }
        }

        private static bool ParseBool(string value, bool defaultValue)
        {
            bool result;
            if (bool.TryParse(value, out result))
                return result;
            int number;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number != 0;
            return defaultValue;
        }

        /// <summary>
        /// The settings as last read; the file is read again when it changed on disk.
        /// </summary>
        private static Dictionary<string, string> LoadSettings()
        {
            string path = SettingsFilePath;
            DateTime fileTime = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
            if (_settings != null && fileTime == _settingsFileTime)
                return _settings;

            var settings = new Dictionary<string, string>();
            if (File.Exists(path))
            {
                try
                {
                    foreach (XElement element in XDocument.Load(path).Root.Elements(SettingElement))
                    {
                        string name = XmlUtilities.GetAttributeVal(element, NameAttribute);
                        if (name != null)
                            settings[name] = element.Value;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Cannot read settings file " + path, ex);
                }
            }

            _settings = settings;
            _settingsFileTime = fileTime;
            return _settings;
        }
    }
}
