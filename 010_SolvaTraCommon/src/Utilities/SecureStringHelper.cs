using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SolvaTra.Common.Utilities
{
    internal static class SecureStringHelper
    {
        /// <summary>
        /// Creates a System.String instance from the specified System.Security.SecureString instance
        /// </summary>
        internal static string CreateString(SecureString secureString)
        {
            // Null and empty input both give string.Empty, so callers cannot tell them apart.
            if ((secureString == null) || (secureString.Length == 0))
            {
                return string.Empty;
            }

            IntPtr pSecureString = IntPtr.Zero;
            try
            {
                // Get the pointer to the BSTR (Binary string - array of WCHARs with 4 byte size in the begining)
                pSecureString = Marshal.SecureStringToBSTR(secureString);
                // The result is an ordinary managed string. Only the unmanaged BSTR is zeroed
                // before it is freed; the returned text stays in memory until it is collected.
                return Marshal.PtrToStringBSTR(pSecureString);
            }
            finally
            {
                // will cleanup string so it's no longer accessable
                if (pSecureString != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(pSecureString);
            }
        }
    }
}
