/*
 * Sets the registry under a TestHome to the state Office leaves after it disables the add-in, then
 * calls ResetAddin and checks each change. The Excel and Word add-in keys start with LoadBehavior
 * 2 and must end with 3, and the friendly name must be kept. Only this add-in's entry in Excel's
 * DisabledItems may go, and its CrashingAddinList entry must be cleared. No PowerPoint key may be
 * created. SetBinary writes raw binary values through native registry calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class IxriViaRegistryHandlerTests
    {
        private const string ExcelAddin = "Software\\Microsoft\\Office\\Excel\\Addins\\IxriVia.IxriViaModule";
        private const string WordAddin = "Software\\Microsoft\\Office\\Word\\Addins\\IxriVia.IxriViaModule";
        private const string ExcelResiliency = "Software\\Microsoft\\Office\\16.0\\Excel\\Resiliency";

        [Fact]
        public void ResetAddin_ReenablesAddinDisabledByOffice()
        {
            using (new TestHome())
            {
                // As Office leaves it after disabling the add-in in Excel and Word.
                RegistryUtils.SetValue(RegHkey.CurrentUser, ExcelAddin, "FriendlyName", "VelnoDor");
                RegistryUtils.SetValue(RegHkey.CurrentUser, ExcelAddin, "LoadBehavior", 2);
                RegistryUtils.SetValue(RegHkey.CurrentUser, WordAddin, "LoadBehavior", 2);
                // The first entry's UTF-16 text holds a loader path and this add-in's friendly
                // name. The second entry names another add-in, which must stay.
                SetBinary(ExcelResiliency + "\\DisabledItems", "6E2B4A1", Encoding.Unicode.GetBytes("\u0001C:\\Addins\\adxloader.dll\0VelnoDor\0"));
                SetBinary(ExcelResiliency + "\\DisabledItems", "1F00C33", Encoding.Unicode.GetBytes("\u0001C:\\Other\\other.dll\0Other Add-in\0"));
                SetBinary(ExcelResiliency + "\\CrashingAddinList", "ixriviamodule", new byte[] { 7 });

                IxriViaRegistryHandler.ResetAddin();

                // 3 is Office's value for loading the add-in at startup.
                Assert.Equal(3, RegistryUtils.GetValue<int>(RegHkey.CurrentUser, ExcelAddin, "LoadBehavior"));
                Assert.Equal(3, RegistryUtils.GetValue<int>(RegHkey.CurrentUser, WordAddin, "LoadBehavior"));
                Assert.Equal("VelnoDor", RegistryUtils.GetValue<string>(RegHkey.CurrentUser, ExcelAddin, "FriendlyName"));
                // Only this add-in's disabled item goes; another add-in stays disabled.
                Assert.Equal(new[] { "1F00C33" }, RegistryUtils.GetKeyProperties(RegHkey.CurrentUser, ExcelResiliency + "\\DisabledItems"));
                Assert.Empty(RegistryUtils.GetKeyProperties(RegHkey.CurrentUser, ExcelResiliency + "\\CrashingAddinList"));
                // Not registered for PowerPoint: nothing is created there.
                Assert.Empty(RegistryUtils.GetSubKeys(RegHkey.CurrentUser, "Software\\Microsoft\\Office\\PowerPoint\\Addins"));
            }
        }

        /// <summary>
        /// Creates or opens the key under HKEY_CURRENT_USER and writes a REG_BINARY value. The
        /// unmanaged buffer and the key handle are released in finally, even when an assertion
        /// throws.
        /// </summary>
        private static void SetBinary(string keyPath, string name, byte[] data)
        {
            UIntPtr key;
            long disposition;
            // Zero is ERROR_SUCCESS. The access asked for allows the value to be written next.
            Assert.Equal(0, Advapi32.RegCreateKeyEx(new UIntPtr((uint)RegHkey.CurrentUser), keyPath, 0, null, RegOption.NonVolatile, RegSam.AllAccess, UIntPtr.Zero, out key, out disposition));
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, buffer, data.Length);
                Assert.Equal(0, Advapi32.RegSetValueEx(key, name, 0, RegistryValueKind.Binary, buffer, data.Length));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                Advapi32.RegCloseKey(key);
            }
        }
    }
}
