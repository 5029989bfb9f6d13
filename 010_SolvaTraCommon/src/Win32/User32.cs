/*
 * Declares user32 window functions and uses GetWindowThreadProcessId to tell whether a window
 * handle belongs to the running process. WindowWrapper turns a raw handle into an IWin32Window so
 * it can own WinForms dialogs.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// GetWindow relationships (uCmd).
    /// </summary>
    public enum GW : uint
    {
        /// <summary>
        /// Values are the native GW_* constants passed as GetWindow's uCmd.
        /// </summary>
        HWNDFIRST = 0,
        HWNDLAST = 1,
        HWNDNEXT = 2,
        HWNDPREV = 3,
        OWNER = 4,
        CHILD = 5,
        ENABLEDPOPUP = 6
    }

    /// <summary>
    /// user32 window calls.
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// Callback for EnumThreadWindows; return true to keep enumerating, false to stop.
        /// </summary>
        internal delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetFocus();

        [DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, GW uCmd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Returns the window's thread id and writes the owning process id to processId.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool EnumThreadWindows(uint threadId, EnumWindowsProc callback, IntPtr lParam);

        /// <summary>
        /// True when the window belongs to this process.
        /// </summary>
        public static bool IsHandleFromCurrentProcess(IntPtr hWnd)
        {
            // A zero handle is rejected before the native call.
            if (hWnd == IntPtr.Zero)
            {
                return false;
            }

            uint processId;
            GetWindowThreadProcessId(hWnd, out processId);
            // Compared as uint because the native call reports the id as an unsigned DWORD.
            return processId == (uint)Process.GetCurrentProcess().Id;
        }
    }

    /// <summary>
    /// A native window handle as a WinForms dialog owner.
    /// </summary>
    public sealed class WindowWrapper : IWin32Window
    {
        /// <summary>
        /// Stores the handle as given; it is not checked with IsWindow.
        /// </summary>
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
