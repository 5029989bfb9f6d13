using System;

namespace SolvaTra.Common.Win32
{
    public static class Win32Helper
    {
        public static bool Is64BitMachine()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// The thread's main window: its first visible top-level window without an owner, or
        /// IntPtr.Zero when it has none.
        /// </summary>
        public static IntPtr GetThreadMainWindowHandle(uint threadId)
        {
            IntPtr mainWindow = IntPtr.Zero;
            User32.EnumThreadWindows(threadId, (hWnd, lParam) =>
            {
                if (User32.IsWindowVisible(hWnd) && User32.GetWindow(hWnd, GW.OWNER) == IntPtr.Zero)
                {
                    mainWindow = hWnd;
                    return false;
                }

                return true;
            }, IntPtr.Zero);
            return mainWindow;
        }
    }
}
