using System;
using System.IO;

namespace SolvaTra.Tests
{
    /// <summary>
    /// Points HOME, where the Win32 stand-in keeps the registry and credentials, at a fresh
    /// temporary folder for one test. The application data folders stay where tests/run-tests.sh
    /// put them for the whole run (XDG_CONFIG_HOME, XDG_DATA_HOME), since the code keeps them.
    /// </summary>
    public sealed class TestHome : IDisposable
    {
        private readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "solvatra-test-" + Guid.NewGuid().ToString("N"));

        public TestHome()
        {
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("HOME", Path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _oldHome);
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}

namespace SolvaTra.Tests
{
    /// <summary>
    /// A fresh HOME (TestHome) holding an empty store of the GData stand-in, which
    /// SOLVATRA_GDATA_STORE points at until disposed.
    /// </summary>
    public sealed class GDataStore : IDisposable
    {
        private readonly TestHome _home = new TestHome();

        public string Home => _home.Path;

        public string Path { get; }

        public GDataStore()
        {
            Path = System.IO.Path.Combine(_home.Path, "gdata");
            Environment.SetEnvironmentVariable("SOLVATRA_GDATA_STORE", Path);
        }

        /// <summary>
        /// Adds an account to the store; with a password, sign-in must give that password.
        /// </summary>
        public void AddAccount(string user, string password = null)
        {
            Directory.CreateDirectory(System.IO.Path.Combine(Path, user));
            if (password != null)
            {
                File.WriteAllText(System.IO.Path.Combine(Path, user, "password"), password);
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SOLVATRA_GDATA_STORE", null);
            _home.Dispose();
        }
    }
}

namespace SolvaTra.Tests
{
    using SolvaTra.Common.Config;

    /// <summary>Loads the add-in module into a host as Office does, the first-run dialogs already answered.</summary>
    internal static class AddinHost
    {
        public static void Load(IxriVia.IxriViaModule module, object host)
        {
            ConfigManager.SetSetting(ConfigManager.SettingName.AgreeToEula, "true");
            ConfigManager.SetSetting(ConfigManager.SettingName.WhatsNewDisplay, "1");
            ConfigManager.SetSetting(ConfigManager.SettingName.WhatsNewDisplayedVersion, typeof(IxriVia.IxriViaModule).Assembly.GetName().Version.ToString());
            module.OnConnection(host);
            module.OnStartupComplete();
        }
    }
}

namespace SolvaTra.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>The message boxes Mono's WinForms has open, and their texts.</summary>
    internal static class MessageBoxes
    {
        public static List<Form> Open()
        {
            return Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList();
        }

        public static string TextOf(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box);
        }
    }
}
