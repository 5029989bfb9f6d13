using System;
using System.IO;
using System.Threading;
using SolvaTra.Common.Config;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Local data folders, install-relative paths, streams, times and safe pool work.
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>
        /// Registry key (HKCU, then HKLM) whose AppDataPath / BigAppDataPath values move the
        /// local data folders.
        /// </summary>
        public const string VendorRegistryKey = @"Software\ExampleVendor";

        private const string ProductFolderName = "SolvaTra";

        private static string _appDataPath;
        private static string _bigAppDataPath;

        /// <summary>
        /// The folder for the add-in's settings and small data (roaming application data).
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                return _appDataPath ?? (_appDataPath = GetDataFolder(ConfigManager.SettingName.AppDataPath, Environment.SpecialFolder.ApplicationData));
            }
        }

        /// <summary>
        /// The folder for large local data such as caches (local application data).
        /// </summary>
        public static string BigAppDataPath
        {
            get
            {
                return _bigAppDataPath ?? (_bigAppDataPath = GetDataFolder(ConfigManager.SettingName.BigAppDataPath, Environment.SpecialFolder.LocalApplicationData));
            }
        }

        /// <summary>
        /// The path of a file shipped beside this assembly.
        /// </summary>
        public static string ConvertToFullPath(string fileName)
        {
            string directory = Path.GetDirectoryName(typeof(CommonUtils).Assembly.Location);
            return Path.Combine(directory ?? string.Empty, fileName);
        }

        public static void CopyStream(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }

        /// <summary>
        /// The UTC time of a Unix timestamp in milliseconds.
        /// </summary>
        public static DateTime FromUnixTimestampMilliSeconds(long milliseconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
        }

        /// <summary>
        /// Runs the action on the thread pool; an exception it throws is logged, never rethrown.
        /// </summary>
        public static void QueueUserWorkItemSafe(ILog log, Action action)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    log.Error("Exception in thread pool work item", ex);
                }
            });
        }

        private static string GetDataFolder(ConfigManager.SettingName setting, Environment.SpecialFolder defaultRoot)
        {
            string path;
            try
            {
                path = RegistryUtils.TryGetValue<string>(VendorRegistryKey, setting.ToString());
            }
            catch (Exception)
            {
                // An unreadable registry leaves the default folder in place.
                path = null;
            }

            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(defaultRoot), ProductFolderName);
            }

            path = Environment.ExpandEnvironmentVariables(path);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
