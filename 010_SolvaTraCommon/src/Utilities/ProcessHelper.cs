using System;
using System.Diagnostics;
using SolvaTra.Common.Win32;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Tells whether a process owns the window that has the focus; opens an address with the
    /// desktop's handler.
    /// </summary>
    public class ProcessHelper
    {
        private readonly Process process;

        public ProcessHelper(Process process)
        {
            ArgChecker.AssertArgNotNull(process, "process");
            this.process = process;
        }

        public bool IsActiveWindow()
        {
            IntPtr handle = User32.GetActiveWindow();
            if (handle == IntPtr.Zero)
                return false;
            uint processId;
            User32.GetWindowThreadProcessId(handle, out processId);
            return processId == process.Id;
        }

        /// <summary>
        /// Opens a web or mail address as the desktop does. Where the runtime's shell execute can't
        /// hand an address on (Mono on Linux), the desktop's URL handler (xdg-open) gets it.
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                    throw;
                Process.Start(new ProcessStartInfo("xdg-open") { Arguments = "\"" + url.Replace("\"", "%22") + "\"", UseShellExecute = false });
            }
        }
    }
}
