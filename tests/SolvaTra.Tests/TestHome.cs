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
