using System;
using System.IO;

namespace SolvaTra.Tests
{
    /// <summary>
    /// Points HOME (where the Win32 stand-in keeps the registry and credentials) and the
    /// application data folder at a fresh temporary folder for one test.
    /// </summary>
    public sealed class TestHome : IDisposable
    {
        private readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "solvatra-test-" + Guid.NewGuid().ToString("N"));

        public TestHome()
        {
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("HOME", Path);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(Path, ".config"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _oldHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
