/*
 * Declares P/Invoke signatures for the registry functions through their ANSI entry points, and
 * wraps the Windows credential manager in ReadCred, WriteCred and DeleteCred, which keep one
 * string per target name as a generic credential. The wrappers marshal the native credential
 * through the private Credential struct and release native memory in finally blocks. Registry
 * callers open or create a key, pass its handle to the query, set, enumerate or delete calls, and
 * release it with RegCloseKey.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Microsoft.Win32;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// Registry access rights and views (samDesired).
    /// </summary>
    [Flags]
    public enum RegSam
    {
        /// <summary>
        /// Values are the Win32 KEY_* access masks, so they combine as flags; Wow6432Key and
        /// Wow6464Key select the 32-bit or 64-bit registry view.
        /// </summary>
        QueryValue = 0x0001,
        SetValue = 0x0002,
        CreateSubKey = 0x0004,
        EnumerateSubKeys = 0x0008,
        Notify = 0x0010,
        CreateLink = 0x0020,
        Wow6432Key = 0x0200,
        Wow6464Key = 0x0100,
        /// <summary>
        /// Read is STANDARD_RIGHTS_READ plus QueryValue, EnumerateSubKeys and Notify: 0x20000 + 0x1
        /// + 0x8 + 0x10 = 0x20019; Write is 0x20000 + 0x2 + 0x4 = 0x20006.
        /// </summary>
        Read = 0x20019,
        Write = 0x20006,
        AllAccess = 0xF003F
    }

    /// <summary>
    /// Win32 error codes returned by the registry functions.
    /// </summary>
    public static class Win32Error
    {
        public const int SUCCESS = (int)SystemErrorCodes.Success;
        public const int ERROR_FILE_NOT_FOUND = (int)SystemErrorCodes.FileNotFound;
        public const int ERROR_MORE_DATA = (int)SystemErrorCodes.MoreData;
    }

    /// <summary>
    /// advapi32 registry and credential manager calls. Registry strings are ANSI.
    /// </summary>
    public static class Advapi32
    {
        /// <summary>
        /// Generic credential type; all three credential wrappers pass it, so an entry is found
        /// only by the same target name and this type.
        /// </summary>
        private const int CRED_TYPE_GENERIC = 1;
        /// <summary>
        /// Keeps the entry for this user across logon sessions on this computer.
        /// </summary>
        private const int CRED_PERSIST_LOCAL_MACHINE = 2;

        /// <summary>
        /// The registry imports return a Win32 error code instead of throwing; compare it with
        /// Win32Error.SUCCESS.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegOpenKeyExA")]
        public static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int ulOptions, RegSam samDesired, out UIntPtr hkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegCreateKeyExA")]
        public static extern int RegCreateKeyEx(UIntPtr hKey, string lpSubKey, int reserved, string lpClass, RegOption dwOptions, RegSam samDesired, UIntPtr lpSecurityAttributes, out UIntPtr phkResult, out long lpdwDisposition);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegQueryValueExA")]
        public static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, out RegistryValueKind lpType, IntPtr lpData, ref uint lpcbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegSetValueExA")]
        public static extern int RegSetValueEx(UIntPtr hKey, string lpValueName, int reserved, RegistryValueKind dwType, IntPtr lpData, int cbData);

        /// <summary>
        /// lpcbName is the buffer size in characters on input and the name length on output, so set
        /// it to the StringBuilder's capacity again before each index.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegEnumKeyExA")]
        public static extern int RegEnumKeyEx(UIntPtr hKey, int dwIndex, StringBuilder lpName, ref uint lpcbName, int lpReserved, IntPtr lpClass, IntPtr lpcbClass, out long lpftLastWriteTime);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegEnumValueA")]
        public static extern int RegEnumValue(UIntPtr hKey, int dwIndex, StringBuilder lpValueName, ref uint lpcValueName, int lpReserved, IntPtr lpType, IntPtr lpData, IntPtr lpcbData);

        /// <summary>
        /// samDesired here picks the registry view (Wow6432Key or Wow6464Key) of the key to delete.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegDeleteKeyExA")]
        public static extern int RegDeleteKeyEx(UIntPtr hKey, string lpSubKey, RegSam samDesired, int reserved);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegDeleteKeyA")]
        public static extern int RegDeleteKey(UIntPtr hKey, string lpSubKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, EntryPoint = "RegDeleteValueA")]
        public static extern int RegDeleteValue(UIntPtr hKey, string lpValueName);

        /// <summary>
        /// Releases a handle returned by RegOpenKeyEx or RegCreateKeyEx.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// Mirrors the native credential field order; strings marshal as UTF-16 pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct Credential
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public long LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CredReadW", SetLastError = true)]
        private static extern bool CredRead(string target, int type, int reservedFlag, out IntPtr credentialPtr);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CredWriteW", SetLastError = true)]
        private static extern bool CredWrite(ref Credential credential, int flags);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CredDeleteW", SetLastError = true)]
        private static extern bool CredDelete(string target, int type, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);

        /// <summary>
        /// Reads the secret kept under key, or null when the store has none.
        /// </summary>
        public static string ReadCred(string key)
        {
            IntPtr credPtr;
            // Any failure of CredRead, not only a missing entry, gives null.
            if (!CredRead(key, CRED_TYPE_GENERIC, 0, out credPtr))
            {
                return null;
            }

            try
            {
                // PtrToStructure copies the fields, strings included, into managed memory, which
                // has to happen before CredFree.
                var cred = (Credential)Marshal.PtrToStructure(credPtr, typeof(Credential));
                if (cred.CredentialBlob == IntPtr.Zero || cred.CredentialBlobSize == 0)
                {
                    return string.Empty;
                }

                // The blob size is in bytes and the stored text is UTF-16, so a 12-byte blob gives
                // 6 characters.
                return Marshal.PtrToStringUni(cred.CredentialBlob, cred.CredentialBlobSize / 2);
            }
            finally
            {
                // The buffer belongs to CredRead, so it is released here even when reading it
                // throws.
                CredFree(credPtr);
            }
        }

        /// <summary>
        /// Keeps secret under key, replacing what was there.
        /// </summary>
        public static void WriteCred(string key, SecureString secret)
        {
            // A null result from the helper is stored as an empty secret.
            string value = SecureStringHelper.CreateString(secret) ?? string.Empty;
            // Unmanaged UTF-16 copy of the secret that CredWrite reads as the blob.
            IntPtr blob = Marshal.StringToCoTaskMemUni(value);
            try
            {
                // CredentialBlobSize counts bytes without the terminating null: "abc" gives 3 * 2
                // = 6, matching what ReadCred divides by two.
                var cred = new Credential
                {
                    Type = CRED_TYPE_GENERIC,
                    TargetName = key,
                    CredentialBlobSize = value.Length * 2,
                    CredentialBlob = blob,
                    Persist = CRED_PERSIST_LOCAL_MACHINE,
                    UserName = Environment.UserName
                };
                if (!CredWrite(ref cred, 0))
                {
                    // GetLastWin32Error holds the native error because the import sets
                    // SetLastError.
                    throw new Exception($"Failed to write credential [{key}] [{Marshal.GetLastWin32Error()}]");
                }
            }
            finally
            {
                // Zeroes the secret's bytes before freeing them, whether or not the write
                // succeeded.
                Marshal.ZeroFreeCoTaskMemUnicode(blob);
            }
        }

        /// <summary>
        /// Removes the secret kept under key.
        /// </summary>
        public static void DeleteCred(string key)
        {
            // Unlike ReadCred, a missing entry counts as a failure here and throws.
            if (!CredDelete(key, CRED_TYPE_GENERIC, 0))
            {
                throw new Exception($"Failed to delete credential [{key}] [{Marshal.GetLastWin32Error()}]");
            }
        }
    }
}
