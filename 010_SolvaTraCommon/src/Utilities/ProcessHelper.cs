using System;
using System.Diagnostics;
using SolvaTra.Common.Win32;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Tells whether a process owns the window that has the focus.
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
    }
}
