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
        /// registered for, and removes the disabled and crashing items Office keeps for it.
        /// </summary>
        public static void ResetAddin()
        {
            foreach (var application in OfficeApplications)
            {
                foreach (var root in new[] { RegHkey.CurrentUser, RegHkey.LocalMachine })
                {
                    string addinKey = $"Software\\Microsoft\\Office\\{application}\\Addins\\{AddinProgId}";
                    if (RegistryUtils.GetKeyProperties(root, addinKey).Count > 0)
                    {
                        RegistryUtils.SetValue(root, addinKey, "LoadBehavior", LoadAtStartup);
                    }
                }

                foreach (var version in OfficeVersions)
                {
                    string resiliencyKey = $"Software\\Microsoft\\Office\\{version}\\{application}\\Resiliency";
                    ClearValues($"{resiliencyKey}\\DisabledItems");
                    ClearValues($"{resiliencyKey}\\CrashingAddinList");
                }
            }
        }

        private static void ClearValues(string keyPath)
        {
            foreach (var valueName in RegistryUtils.GetKeyProperties(RegHkey.CurrentUser, keyPath))
            {
                RegistryUtils.DeleteValue(RegHkey.CurrentUser, keyPath, valueName);
            }
        }
    }
}
