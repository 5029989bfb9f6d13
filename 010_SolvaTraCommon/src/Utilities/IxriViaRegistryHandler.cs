using System;
using System.Linq;
using System.Text;
using SolvaTra.Common.Win32;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// The add-in's registration with the Office applications it runs in.
    /// </summary>
    public static class IxriViaRegistryHandler
    {
        /// <summary>
        /// COM ProgId of the add-in module (IxriVia.IxriViaModule).
        /// </summary>
        public const string AddinProgId = "IxriVia.IxriViaModule";

        /// <summary>
        /// LoadBehavior 3: connected, and loaded at start-up.
        /// </summary>
        public const int LoadAtStartup = 3;

        private static readonly string[] OfficeApplications = { "Word", "Excel", "PowerPoint" };
        private static readonly string[] OfficeVersions = { "12.0", "14.0", "15.0", "16.0" };

        /// <summary>
        /// Sets the add-in's LoadBehavior back to load at start-up in every application it is
        /// registered for, and removes the disabled and crashing items Office keeps for it. Of the
        /// disabled items only those that name the add-in (its ProgId or registered friendly name)
        /// go; other add-ins stay disabled.
        /// </summary>
        public static void ResetAddin()
        {
            foreach (var application in OfficeApplications)
            {
                string[] names = { AddinProgId };
                foreach (var root in new[] { RegHkey.CurrentUser, RegHkey.LocalMachine })
                {
                    string addinKey = $"Software\\Microsoft\\Office\\{application}\\Addins\\{AddinProgId}";
                    if (RegistryUtils.GetKeyProperties(root, addinKey).Count > 0)
                    {
                        RegistryUtils.SetValue(root, addinKey, "LoadBehavior", LoadAtStartup);
                        string friendlyName = RegistryUtils.TryGetValue<string>(root, addinKey, "FriendlyName");
                        if (!string.IsNullOrEmpty(friendlyName))
                        {
                            names = names.Concat(new[] { friendlyName }).ToArray();
                        }
                    }
                }

                foreach (var version in OfficeVersions)
                {
                    string resiliencyKey = $"Software\\Microsoft\\Office\\{version}\\{application}\\Resiliency";
                    ClearValues($"{resiliencyKey}\\DisabledItems", names);
                    ClearValues($"{resiliencyKey}\\CrashingAddinList", null);
                }
            }
        }

        /// <summary>Removes the key's values; with <paramref name="names"/>, only those whose data names one of them.</summary>
        private static void ClearValues(string keyPath, string[] names)
        {
            foreach (var valueName in RegistryUtils.GetKeyProperties(RegHkey.CurrentUser, keyPath))
            {
                if (names == null || NamesAny(keyPath, valueName, names))
                {
                    RegistryUtils.DeleteValue(RegHkey.CurrentUser, keyPath, valueName);
                }
            }
        }

        /// <summary>
        /// Whether the value's data (Office writes the disabled item's path and name as UTF-16
        /// text in a binary value) holds one of the names.
        /// </summary>
        private static bool NamesAny(string keyPath, string valueName, string[] names)
        {
            byte[] data = RegistryUtils.TryGetValue<byte[]>(RegHkey.CurrentUser, keyPath, valueName);
            if (data == null)
            {
                return false;
            }
            string text = Encoding.Unicode.GetString(data);
            return names.Any(name => text.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
