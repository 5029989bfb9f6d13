/*
 * Asks the Windows shell, through SHGetFileInfo, for the icon it shows for a file name or
 * extension, returns a managed copy of it and frees the native handle. Because the file-attributes
 * flag is set, the shell works from the name alone and nothing on disk is read.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// The shell's icon for a file type, looked up by file name or extension (the file need not
    /// exist).
    /// </summary>
    public static class CommonFilesIcons
    {
        /// <summary>
        /// The value is OR'd straight into the shell flags, so it has to stay one of the shell's
        /// icon size flags.
        /// </summary>
        public enum SystemIconSize
        {
            Large = 0x0,
            Small = 0x1
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        /// <summary>
        /// Field order and Unicode strings must match the native structure that SHGetFileInfoW
        /// fills, and cbFileInfo passes its marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetFileInfoW")]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The icon, or null when the shell has none.
        /// </summary>
        public static Icon IconFromExtensionShell(string fileNameOrExtension, SystemIconSize size)
        {
            var info = new SHFILEINFO();
            SHGetFileInfo(fileNameOrExtension, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | (uint)size);
            if (info.hIcon == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                // Icon.FromHandle does not own the handle, so a clone is returned while the handle
                // itself is destroyed in finally.
                return (Icon)Icon.FromHandle(info.hIcon).Clone();
            }
            finally
            {
                DestroyIcon(info.hIcon);
            }
        }
    }
}
