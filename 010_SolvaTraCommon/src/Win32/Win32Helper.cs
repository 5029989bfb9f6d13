using System;

namespace SolvaTra.Common.Win32
{
    public static class Win32Helper
    {
        public static bool Is64BitMachine()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
