/*
 * Reads the installed add-in version from the registry on first access and caches it in static
 * fields for the process. The key name depends on whether the host application is Outlook, and the
 * current-user hive is tried before the local-machine hive.
 */
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using System;
using System.Reflection;

namespace Solvatra.Common
{
    /// <summary>Use to manage the version of the office add-in</summary>
    public class VersionManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object _versionLock = new object();
        private static Version _version = null;
        private static bool _versionInit = false;

        public static Version VersionNumber
        {
            get
            {
                if (!_versionInit)
                {
                    lock (_versionLock)
                    {
                        // Checked again inside the lock so a thread that waited on another
                        // thread's initialization does not read the registry a second time.
                        if (!_versionInit)
                        {
                            var officeType = "Office";
                            if (SolvaTraContext.Context.OfficeApplication == OfficeApplication.Outlook)
                                officeType = "Outlook";

                            var value = RegistryUtils.TryGetValue<string>(RegHkey.CurrentUser, $"Software\\ExampleVendor\\ExampleVendor For {officeType}", "InstalledVersion");
                            if (value.IsNullOrEmpty())
                                value = RegistryUtils.TryGetValue<string>(RegHkey.LocalMachine, $"Software\\ExampleVendor\\ExampleVendor For {officeType}", "InstalledVersion");
                            // A missing value caches null and is never retried, because the init
                            // flag is still set below.
                            if (value.IsNullOrEmpty())
                            {
                                _log.ErrorFormat("Version in registry can't be found!");
                                _version = null;
                            }
                            else
                            {
                                // new Version throws on a malformed string such as "abc"; the flag
                                // then stays false, so the next read retries.
                                _version = new Version(value);
                            }
                            _versionInit = true;
                        }
                    }
                }
                return _version;
            }
        }
    }
}
