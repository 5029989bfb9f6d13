using System;
using System.Runtime.InteropServices;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// Sequential layout with two 32-bit fields matches the native point. Field order must not
    /// change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// cbSize must be set to Marshal.SizeOf of this struct before the native call fills it. The
    /// field order has to match the native layout exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WindowInfo
    {
        public Int32 cbSize;                //  The size, in bytes, of the structure.
        public Rect rcWindow;               // The coordinates of the window.
        public Rect rcClient;               // The coordinates of the client area.
        public Int32 dwStyle;               // The window styles (http://msdn.microsoft.com/en-us/library/windows/desktop/ms632600.aspx)
        public Int32 dwExStyle;             // The extended window styles   (http://msdn.microsoft.com/en-us/library/windows/desktop/ff700543.aspx)
        public Int32 dwWindowStatus;        // The window status.
        public Int32 cxWindowBorders;       // The width, in pixels, of the window borders.
        public Int32 cyWindowBorders;
        public UInt16 atomWindowtype;       // The window class atom (see RegisterClass).
        public UInt16 wCreatorVersion;      // The Microsoft Windows version for which the window was created.
    }

    /// <summary>
    /// A C# struct is sequential by default, so the base struct comes first and MouseData follows
    /// it. That ordering is what lets the extended form be read from the same pointer.
    /// </summary>
    internal struct MOUSEHOOKSTRUCTEX
    {
        public MOUSEHOOKSTRUCT mouseHookStruct;
        public uint MouseData;
    }

    /// <summary>
    /// IntPtr fields make the struct size depend on the process bitness. Do not replace them with
    /// fixed-width integers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MOUSEHOOKSTRUCT
    {
        public POINT pt;
        public IntPtr hwnd;
        public uint wHitTestCode;
        public IntPtr dwExtraInfo;
    }
}
