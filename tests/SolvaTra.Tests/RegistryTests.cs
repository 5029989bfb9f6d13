using System;
using System.Collections.Generic;
using System.Globalization;
using Solvatra.Common;
using SolvaTra.Common;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class RegistryTests
    {
        private const string Key = "Software\\ExampleVendor\\RegistryTests";
        private const string ServerKey = "Software\\Jive\\DefaultServer";

        [Fact]
        public void RegistryUtils_WritesReadsEnumeratesAndDeletes()
        {
            using (new TestHome())
            {
                // Three value types go to one key and a subkey gets an int; the machine hive gets
                // a clashing Name plus a value only it has.
                RegistryUtils.SetValue(RegHkey.CurrentUser, Key, "Name", "Grüße");
                RegistryUtils.SetValue(RegHkey.CurrentUser, Key, "Count", 7);
                RegistryUtils.SetValue(RegHkey.CurrentUser, Key, "Big", 5L);
                RegistryUtils.SetValue(RegHkey.CurrentUser, Key + "\\Sub", "x", 1);
                RegistryUtils.SetValue(RegHkey.LocalMachine, Key, "Name", "machine");
                RegistryUtils.SetValue(RegHkey.LocalMachine, Key, "OnlyMachine", "m");

                Assert.Equal("Grüße", RegistryUtils.GetValue<string>(RegHkey.CurrentUser, Key, "Name"));
                Assert.Equal(7, RegistryUtils.GetValue<int>(RegHkey.CurrentUser, Key, "Count"));
                Assert.Equal(5L, RegistryUtils.GetValue<long>(RegHkey.CurrentUser, Key, "Big"));
                // The current user wins; the machine is read only where the user has nothing.
                Assert.Equal("Grüße", RegistryUtils.TryGetValue<string>(Key, "Name"));
                Assert.Equal("m", RegistryUtils.TryGetValue<string>(Key, "OnlyMachine"));
                // Names come back in name order, not the order written; GetAllKeyValues holds only
                // the string value, leaving out Count and Big.
                Assert.Equal(new[] { "Big", "Count", "Name" }, RegistryUtils.GetKeyProperties(RegHkey.CurrentUser, Key));
                Assert.Equal(new Dictionary<string, string> { { "Name", "Grüße" } }, RegistryUtils.GetAllKeyValues(RegHkey.CurrentUser, Key));
                Assert.Equal(new[] { "Sub" }, RegistryUtils.GetSubKeys(RegHkey.CurrentUser, Key));

                RegistryUtils.DeleteValue(RegHkey.CurrentUser, Key, "Count");
                RegistryUtils.DeleteKey(RegHkey.CurrentUser, Key + "\\Sub");
                Assert.Equal(-1, RegistryUtils.TryGetValue(RegHkey.CurrentUser, Key, "Count", -1));
                Assert.Empty(RegistryUtils.GetSubKeys(RegHkey.CurrentUser, Key));
                // Missing or of another type: GetValue<T> throws, TryGetValue gives the default.
                Assert.Throws<Exception>(() => RegistryUtils.GetValue<int>(RegHkey.CurrentUser, Key, "Count"));
                Assert.Throws<Exception>(() => RegistryUtils.GetValue<int>(RegHkey.CurrentUser, Key, "Name"));
                Assert.Equal(0, RegistryUtils.TryGetValue<int>(RegHkey.CurrentUser, Key, "Name"));
                // A key that does not exist gives an empty dictionary, not an exception.
                Assert.Empty(RegistryUtils.GetAllKeyValues(RegHkey.CurrentUser, Key + "\\Missing"));
            }
        }

        /// <summary>
        /// Row 1: a valid CurrentUser URL wins over the machine's installer name, and OAuth is
        /// forced. Row 2: the machine ServerUrl is not a URL, so the expected address comes from
        /// the installer name, and no login type is forced even with UseSSO set. Row 3: a valid
        /// machine URL with UseSSO and no installer name gives session-based login.
        /// </summary>
        [Theory]
        [InlineData(RegHkey.CurrentUser, "https://cu.example.com/", "OAuth", null, "Setup[lm.example.com].exe", "https://cu.example.com/", LoginType.OAuth)]
        [InlineData(RegHkey.LocalMachine, "not a url", null, "True", "Setup[#lm.example.com@3A8443@2Fjive].exe", "https://lm.example.com:8443/jive", null)]
        [InlineData(RegHkey.LocalMachine, "http://lm.example.com/", null, "True", null, "http://lm.example.com/", LoginType.SessionBased)]
        public void DefaultServerInfo_ReadsServerUrlThenInstallerName(RegHkey hive, string serverUrl, string forceLoginType, string useSso, string installerName, string expectedUrl, LoginType? expectedLogin)
        {
            using (new TestHome())
            {
                RegistryUtils.SetValue(hive, ServerKey, "ServerUrl", serverUrl);
                if (forceLoginType != null) RegistryUtils.SetValue(hive, ServerKey, "ForceLoginType", forceLoginType);
                if (useSso != null) RegistryUtils.SetValue(hive, ServerKey, "UseSSO", useSso);
                // The installer name always goes to the machine hive, whichever hive holds the
                // other values.
                if (installerName != null) RegistryUtils.SetValue(RegHkey.LocalMachine, ServerKey, "InstallerName", installerName);

                var info = new DefaultServerInfo();

                Assert.Equal(expectedUrl, info.Url.ToString());
                Assert.Equal(expectedLogin, info.ForceLoginType);
            }
        }

        [Fact]
        public void StringOverrideResourceManager_And_VersionManager_ReadTheRegistry()
        {
            using (new TestHome())
            {
                // No key for fr-FR: the two-letter key holds the overrides (only strings count).
                RegistryUtils.SetValue(RegHkey.LocalMachine, "SOFTWARE\\ExampleVendor\\fr", "Yes", "Oui");
                // An int value under the same key is not an override, so "No" comes back
                // unchanged.
                RegistryUtils.SetValue(RegHkey.LocalMachine, "SOFTWARE\\ExampleVendor\\fr", "No", 0);
                RegistryUtils.SetValue(RegHkey.LocalMachine, "Software\\ExampleVendor\\ExampleVendor For Office", "InstalledVersion", "2.5.1.7");
                RegistryUtils.SetValue(RegHkey.CurrentUser, "Software\\ExampleVendor\\ExampleVendor For Office", "InstalledVersion", "");
                // The version is read under the context the add-in sets as it loads.
                var module = new IxriVia.IxriViaModule();
                AddinHost.Load(module, new Microsoft.Office.Interop.Word.Application());
                module.OnBeginShutdown();

                var resources = new StringOverrideResourceManager("SolvaTra.Resources.LanguageResources.GlobalResources", typeof(StringOverrideResourceManager).Assembly, new CultureInfo("fr-FR"));

                Assert.Equal("Oui", resources.GetString("Yes", CultureInfo.InvariantCulture));
                Assert.Equal("No", resources.GetString("No", CultureInfo.InvariantCulture));
                Assert.Equal(new Version(2, 5, 1, 7), VersionManager.VersionNumber);
            }
        }
    }
}
