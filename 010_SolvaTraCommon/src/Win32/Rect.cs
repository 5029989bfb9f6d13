using System.Runtime.InteropServices;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// The native RECT: left, top, right and bottom edges.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
