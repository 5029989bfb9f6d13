/*
 * Reads, writes, enumerates and deletes Windows registry keys and values by calling Advapi32
 * directly on native handles rather than through the managed Registry classes. Each public method
 * opens or creates a key under the given root, does its work, and closes the handle in a finally
 * block. Value reads go through the private RegQueryValueEx wrapper, which allocates an HGlobal
 * buffer and retries once with a larger one. The object GetValue then turns the raw bytes into a
 * string, byte[], int or long according to the registry value type. The enumerators and deletes
 * treat ERROR_FILE_NOT_FOUND as an empty result or a no-op, and the object GetValue returns null
 * for it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Win32;

namespace SolvaTra.Common.Utilities
{
    public static class RegistryUtils
    {
        #region REGISTRY GET VALUE
        /// <summary>
        /// GetValue
        /// </summary>
        public static T GetValue<T>(RegHkey rootHkey, string keyPath, string propName)
        {
            ArgChecker.AssertArgNotNullOrEmpty(keyPath, "keyPath");
            // Always reads the 64-bit view. A null result here can only mean the key or value was
            // not found, because every other failure, including an unsupported value type, throws
            // inside GetValue.
            var registryValue = GetValue(rootHkey, keyPath, propName, RegSam.Wow6464Key);
            if (null == registryValue)
            {
                throw new Exception($"Registry property value not found: [{rootHkey}\\{keyPath}\\{propName}]");
            }

            // The type test is exact on the boxed value and does no conversion. A REG_DWORD comes
            // back as int, so asking for long or uint throws here.
            if (!(registryValue is T))
            {
                throw new Exception($"Registry property value type doesn't match the requested type: [{rootHkey}\\{keyPath}\\{propName}] [{typeof(T)}] [{registryValue.GetType()}]");
            }

            return (T)registryValue;
        }

        /// <summary>
        /// TryGetValue
        /// </summary>
        public static T TryGetValue<T>(RegHkey rootHkey, string keyPath, string propertyName, T defaultValue = default(T))
        {
            ArgChecker.AssertArgNotNullOrEmpty(keyPath, "keyPath");
            // Unlike GetValue<T>, a missing value or a type mismatch gives defaultValue. Other
            // native failures still throw from GetValue.
            var value = GetValue(rootHkey, keyPath, propertyName, RegSam.Wow6464Key);
            if (null == value || !(value is T))
            {
                return defaultValue;
            }

            return (T)value;
        }

        /// <summary>
        /// TryGetValue
        /// </summary>
        public static T TryGetValue<T>(string keyPath, string propertyName, T defaultValue = default(T))
        {
            // CurrentUser is tried first, so a per-user value overrides a machine-wide one. When
            // the CurrentUser value is missing, this call returns defaultValue. If defaultValue
            // does not pass the IsNullOrEmpty check, LocalMachine is never read.
            T value = TryGetValue(RegHkey.CurrentUser, keyPath, propertyName, defaultValue);
            if (value.IsNullOrEmpty())
                value = TryGetValue(RegHkey.LocalMachine, keyPath, propertyName, defaultValue);
            return value;
        }

        /// <summary>
        /// Returns a boxed string for REG_SZ and REG_EXPAND_SZ, with no environment expansion. It
        /// returns byte[] for REG_BINARY, int for REG_DWORD and long for REG_QWORD, and null when
        /// the key or value does not exist. It throws for any other error code or value type.
        /// </summary>
        public static object GetValue(RegHkey rootHkey, string keyPath, string propName, RegSam sam)
        {
            ArgChecker.AssertArgNotNullOrEmpty(keyPath, "keyPath");
            UIntPtr pResult = UIntPtr.Zero;
            IntPtr pValue = IntPtr.Zero;
            try
            {
                // The root enum value is passed as a predefined HKEY handle, opened with
                // QueryValue access combined with the caller's view flag.
                int hr = Advapi32.RegOpenKeyEx(new UIntPtr((uint)rootHkey), keyPath, 0, RegSam.QueryValue | sam, out pResult);
                if (hr == Win32Error.SUCCESS)
                {
                    RegistryValueKind propertyType;
                    uint byteCount;
                    // The wrapper allocates pValue even when the query fails, so the finally block
                    // frees it whatever hr is.
                    hr = RegQueryValueEx(pResult, propName, out propertyType, out pValue, out byteCount);
                    if (hr == Win32Error.SUCCESS)
                    {
                        if (propertyType == RegistryValueKind.String || propertyType == RegistryValueKind.ExpandString)
                        {
                            return Marshal.PtrToStringAnsi(pValue);
                        }
                        else if (propertyType == RegistryValueKind.Binary)
                        {
                            // byteCount is the size the query reported, so the array holds exactly
                            // the value's data bytes.
                            var data = new byte[byteCount];
                            Marshal.Copy(pValue, data, 0, data.Length);
                            return data;
                        }
                        else if (propertyType == RegistryValueKind.DWord)
                        {
                            // REG_DWORD data is 4 bytes and REG_QWORD data is 8 bytes, read from
                            // the start of the buffer.
                            return Marshal.ReadInt32(pValue);
                        }
                        else if (propertyType == RegistryValueKind.QWord)
                        {
                            return Marshal.ReadInt64(pValue);
                        }
                    }
                }

                // Reached when the open failed, when the query failed, or when the query succeeded
                // on an unhandled type such as REG_MULTI_SZ. Only not-found becomes null; every
                // other case throws with the Win32 code.
                if (hr == Win32Error.ERROR_FILE_NOT_FOUND)
                {
                    return null;
                }

                throw new Exception($"Failed to get registry key value [{rootHkey}\\{keyPath}\\{propName}] [{hr}]");
            }
            finally
            {
                // Cleanup sits in finally so every return and throw path closes the key and frees
                // the buffer.
                if (pResult != UIntPtr.Zero)
                {
                    Advapi32.RegCloseKey(pResult);
                }
                if (pValue != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pValue);
                }
            }
        }
        #endregion REGISTRY GET VALUE

        #region REGISTRY SET VALUE
        /// <summary>
        /// SetValue
        /// </summary>
        public static void SetValue(RegHkey rootHkey, string keyPath, string propName, object propValue)
        {
            ArgChecker.AssertArgNotNullOrEmpty(keyPath, "keyPath");
            SetValue(rootHkey, keyPath, propName, propValue, RegSam.Wow6464Key);
        }

        /// <summary>
        /// Creates the key path if it is missing, so an absent key never causes a failure.
        /// Supported values are string (REG_SZ), int (REG_DWORD) and long (REG_QWORD). Any other
        /// type throws before anything is written.
        /// </summary>
        public static void SetValue(RegHkey rootHkey, string keyPath, string propName, object propValue, RegSam sam)
        {
            ArgChecker.AssertArgNotNullOrEmpty(keyPath, "keyPath");
            UIntPtr pResult = UIntPtr.Zero;
            IntPtr pValue = IntPtr.Zero; ;
            try
            {
                long disp;
                // AllAccess is requested because the same handle is used for RegSetValueEx. disp
                // reports whether the key was created or opened and is not read.
                int hr = Advapi32.RegCreateKeyEx(new UIntPtr((uint)rootHkey), keyPath, 0, null, RegOption.NonVolatile, RegSam.AllAccess | sam, UIntPtr.Zero, out pResult, out disp);
                if (hr == Win32Error.SUCCESS)
                {
                    int byteCount;
                    RegistryValueKind propertyType;
                    if (propValue is string)
                    {
                        propertyType = RegistryValueKind.String;
                        // The size is measured with Encoding.Default, plus one byte for the
                        // terminating null written by StringToHGlobalAnsi. For example, "abc"
                        // gives 3 + 1 = 4 bytes.
                        byteCount = Encoding.Default.GetByteCount((string)propValue) + 1;
                        pValue = Marshal.StringToHGlobalAnsi((string)propValue);
                    }
                    else if (propValue is byte[])
                    {
                        throw new NotImplementedException("Setting byte[] registry value is not implemented");
                    }
                    else if (propValue is int)
                    {
                        propertyType = RegistryValueKind.DWord;
                        byteCount = Marshal.SizeOf(typeof(int));
                        pValue = Marshal.AllocHGlobal(byteCount);
                        Marshal.WriteInt32(pValue, (int)propValue);
                    }
                    else if (propValue is long)
                    {
                        propertyType = RegistryValueKind.QWord;
                        byteCount = Marshal.SizeOf(typeof(long));
                        pValue = Marshal.AllocHGlobal(byteCount);
                        Marshal.WriteInt64(pValue, (long)propValue);
                    }
                    else
                    {
                        // A null propValue matches no branch, so GetType here raises a
                        // NullReferenceException rather than this message.
                        throw new Exception("Not supported property value type: " + propValue.GetType());
                    }

                    hr = Advapi32.RegSetValueEx(pResult, propName, 0, propertyType, pValue, byteCount);
                }

                // hr holds whichever native call ran last, so this check covers a failed create as
                // well as a failed set.
                if (hr != Win32Error.SUCCESS)
                {
                    throw new Exception($"Failed to set registry key value [{rootHkey}\\{keyPath}\\{propName}] [{hr}]");
                }
            }
            finally
            {
                if (pResult != UIntPtr.Zero)
                {
                    Advapi32.RegCloseKey(pResult);
                }
                if (pValue != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pValue);
                }
            }
        }
        #endregion REGISTRY SET VALUE

        #region REGISTRY REMOVE KEY/PROPERTY
        /// <summary>
        /// GetSubKeys
        /// </summary>
        public static ICollection<string> GetSubKeys(RegHkey rootHkey, string keyPath, RegSam sam = RegSam.Wow6464Key)
        {
            ArgChecker.AssertArgNotNullOrEmpty(keyPath, "keyPath");
            // A missing key leaves this list empty instead of throwing.
            List<string> subKeys = new List<string>();

            UIntPtr pResult = UIntPtr.Zero;
            try
            {
                int hr = Advapi32.RegOpenKeyEx(new UIntPtr((uint)rootHkey), keyPath, 0, RegSam.Read | sam, out pResult);
                if (hr == Win32Error.SUCCESS)
                {
                    // One builder is reused for every name. keyNameSize is reset to 1024 on each
                    // pass because the API overwrites it with the length of the returned name.
                    StringBuilder keyNameBuilder = new StringBuilder(1024);
                    int index = 0;
                    // Indexes run from 0 upward. Any non-success code ends the loop silently,
                    // including the code that marks the end of the list.
                    while (hr == Win32Error.SUCCESS)
                    {
                        uint keyNameSize = 1024;
                        long lastWriteTime;
                        hr = Advapi32.RegEnumKeyEx(pResult, index++, keyNameBuilder, ref keyNameSize, 0, IntPtr.Zero, IntPtr.Zero, out lastWriteTime);
                        if (hr == Win32Error.SUCCESS && keyNameBuilder.Length > 0)
                        {
                            subKeys.Add(keyNameBuilder.ToString());
                        }
                    }
                }
                else if (hr != Win32Error.ERROR_FILE_NOT_FOUND)
                {
                    // Only not-found is tolerated; other open failures, such as access denied,
                    // throw.
                    throw new Exception($"Failed to open registry key [{rootHkey}\\{keyPath}] [{hr}]");
                }
            }
            finally
            {
                if (pResult != UIntPtr.Zero)
                {
                    Advapi32.RegCloseKey(pResult);
                }
            }

            return subKeys;
        }

        /// <summary>
        /// Maps each value name under the key to its data, keeping only REG_SZ values. A missing
        /// key gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetAllKeyValues(RegHkey rootHkey, string keyPath, RegSam sam = RegSam.Wow6464Key)
        {
            ArgChecker.AssertArgNotNullOrEmpty(keyPath, "keyPath");
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            UIntPtr pResult = UIntPtr.Zero;
            try
            {
                int hr = Advapi32.RegOpenKeyEx(new UIntPtr((uint)rootHkey), keyPath, 0, RegSam.Read | sam, out pResult);
                if (hr == Win32Error.SUCCESS)
                {
                    StringBuilder idxValueBuilder = new StringBuilder(1024);
                    int index = 0;
                    while (hr == Win32Error.SUCCESS)
                    {
                        uint idxValueLen = 1024;
                        hr = Advapi32.RegEnumValue(pResult, index++, idxValueBuilder, ref idxValueLen, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                        if (hr == Win32Error.SUCCESS && idxValueBuilder.Length > 0)
                        {
                            string propertyName = idxValueBuilder.ToString();
                            RegistryValueKind propertyType;
                            IntPtr pResult2;
                            // A second query reads each value's data. Its hr replaces the
                            // enumeration code, so a failed query also ends the enumeration loop.
                            hr = RegQueryValueEx(pResult, propertyName, out propertyType, out pResult2, out _);
                            // REG_EXPAND_SZ and all non-string types are skipped silently.
                            if (hr == Win32Error.SUCCESS && propertyType == RegistryValueKind.String)
                            {
                                keyValues.Add(propertyName, Marshal.PtrToStringAnsi(pResult2));
                            }
                        }
                    }
                }
                else if (hr != Win32Error.ERROR_FILE_NOT_FOUND)
                {
                    throw new Exception($"Failed to open registry key [{rootHkey}\\{keyPath}] [{hr}]");
                }
            }
            finally
            {
                if (pResult != UIntPtr.Zero)
                {
                    Advapi32.RegCloseKey(pResult);
                }
            }

            return keyValues;
        }

        /// <summary>
        /// GetKeyProperties
        /// </summary>
        public static ICollection<string> GetKeyProperties(RegHkey rootHkey, string keyPath, RegSam sam = RegSam.Wow6464Key)
        {
            ArgChecker.AssertArgNotNullOrEmpty(keyPath, "keyPath");
            // Collects value names of any type without reading their data, with the same
            // enumeration loop and end condition as GetSubKeys.
            List<string> keyProps = new List<string>();

            UIntPtr pResult = UIntPtr.Zero;
            try
            {
                int hr = Advapi32.RegOpenKeyEx(new UIntPtr((uint)rootHkey), keyPath, 0, RegSam.Read | sam, out pResult);
                if (hr == Win32Error.SUCCESS)
                {
                    StringBuilder idxValue = new StringBuilder(1024);
                    int index = 0;
                    while (hr == Win32Error.SUCCESS)
                    {
                        uint idxValueLen = 1024;
                        hr = Advapi32.RegEnumValue(pResult, index++, idxValue, ref idxValueLen, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                        if (hr == Win32Error.SUCCESS && idxValue.Length > 0)
                        {
                            keyProps.Add(idxValue.ToString());
                        }
                    }
                }
                else if (hr != Win32Error.ERROR_FILE_NOT_FOUND)
                {
                    throw new Exception($"Failed to open registry key [{rootHkey}\\{keyPath}] [{hr}]");
                }
            }
            finally
            {
                if (pResult != UIntPtr.Zero)
                {
                    Advapi32.RegCloseKey(pResult);
                }
            }

            return keyProps;
        }

        /// <summary>
        /// Deletes registry key
        /// </summary>
        /// <param name="rootHkey">root hkey</param>
        /// <param name="keyPath">registry key path without root hkey (example: "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer")</param>
        /// <param name="sam">registry operation view (for 64 bit registries on 64 bit machines) should be RegSam.Wow6464Key by default</param>
        public static void DeleteKey(RegHkey rootHkey, string keyPath, RegSam sam = RegSam.Wow6464Key)
        {
            ArgChecker.AssertArgNotNullOrEmpty(keyPath, "keyPath");
            UIntPtr pResult = UIntPtr.Zero;
            try
            {
                int hr;
                // RegDeleteKeyEx takes the view flag, so the key is removed from the requested
                // view. On a 32-bit machine, plain RegDeleteKey is used and sam is ignored.
                if (Win32Helper.Is64BitMachine())
                {
                    hr = Advapi32.RegDeleteKeyEx(new UIntPtr((uint)rootHkey), keyPath, RegSam.AllAccess | sam, 0);
                }
                else
                {
                    hr = Advapi32.RegDeleteKey(new UIntPtr((uint)rootHkey), keyPath);
                }

                // Deleting a key that does not exist is a no-op.
                if (hr != Win32Error.SUCCESS && hr != Win32Error.ERROR_FILE_NOT_FOUND)
                {
                    throw new Exception($"Failed to delete registry key [{rootHkey}\\{keyPath}] [{hr}]");
                }
            }
            finally
            {
                if (pResult != UIntPtr.Zero)
                {
                    Advapi32.RegCloseKey(pResult);
                }
            }
        }

        /// <summary>
        /// DeleteValue
        /// </summary>
        public static void DeleteValue(RegHkey rootHkey, string keyPath, string propName, RegSam sam = RegSam.Wow6464Key)
        {
            ArgChecker.AssertArgNotNullOrEmpty(keyPath, "keyPath");
            // propName must be non-empty, so the key's unnamed value cannot be deleted through
            // this method.
            ArgChecker.AssertArgNotNullOrEmpty(propName, "propName");
            UIntPtr pResult = UIntPtr.Zero;
            try
            {
                long disp;
                // The handle comes from RegCreateKeyEx, so a missing key path is created before
                // the value delete is attempted.
                int hr = Advapi32.RegCreateKeyEx(new UIntPtr((uint)rootHkey), keyPath, 0, null, RegOption.NonVolatile, RegSam.AllAccess | sam, UIntPtr.Zero, out pResult, out disp);
                if (hr == Win32Error.SUCCESS)
                {
                    hr = Advapi32.RegDeleteValue(pResult, propName);
                }

                // A value that is already absent is a no-op.
                if (hr != Win32Error.SUCCESS && hr != Win32Error.ERROR_FILE_NOT_FOUND)
                {
                    throw new Exception($"Failed to delete registry key value [{rootHkey}\\{keyPath}\\{propName}] [{hr}]");
                }
            }
            finally
            {
                if (pResult != UIntPtr.Zero)
                {
                    Advapi32.RegCloseKey(pResult);
                }
            }
        }
        #endregion REGISTRY REMOVE KEY/PROPERTY

        #region PRIVATE FUNCTIONS
        /// <summary>
        /// This Wrapper handles a REG_SZ registry string that is up to 256 characters long. 
        /// Strings longer than 256 characters need a larger 'pResult' buffer, 
        /// and an error that indicates a 'Buffer-To-Small' causes the function to retry with a larger buffer.
        /// @lpName	[in] A pointer to a null-terminated string containing the name of the value to query. 
        /// If this parameter is NULL or an empty string, the function retrieves the type and data for the key's unnamed value, if any.
        /// @lpReserved: This parameter is reserved and must be NULL.
        /// @lpType	[out, optional] A pointer to a variable that receives a code indicating the type of data stored in the specified value.
        /// @pResult [out, optional] A pointer to a buffer that receives the value's data.
        /// @lpcbResult	[out] A pointer to a variable that specifies the size of the buffer, in bytes.
        /// </summary>
        private static int RegQueryValueEx(UIntPtr hkey, string propName, out RegistryValueKind lpType, out IntPtr pResult, out uint byteCount)
        {
            // The first try uses a 256-byte buffer. A larger value makes the call return
            // ERROR_MORE_DATA and write the required size into pResultByteCount.
            uint pResultByteCount = 256;
            pResult = Marshal.AllocHGlobal((int)pResultByteCount);

            int hr = Advapi32.RegQueryValueEx(hkey, propName, 0, out lpType, pResult, ref pResultByteCount);
            // There is only one retry, at the reported size. If the second call also fails, its
            // code is returned, and pResult still holds an allocated buffer for the caller to
            // free.
            if (hr == Win32Error.ERROR_MORE_DATA)
            {
                Marshal.FreeHGlobal(pResult);
                pResult = Marshal.AllocHGlobal((int)pResultByteCount);
                hr = Advapi32.RegQueryValueEx(hkey, propName, 0, out lpType, pResult, ref pResultByteCount);
            }

            // After a successful call this is the size of the data returned, not the size of the
            // buffer.
            byteCount = pResultByteCount;
            return hr;
        }
        #endregion PRIVATE FUNCTIONS
    }
}
