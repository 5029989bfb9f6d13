using System;
using System.IO;
using System.Windows.Forms;
using SolvaTra.Common.Licensing;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class LicensingManagerTests
    {
        [Fact]
        public void CheckIfLicenseAvailable_AccountWithoutKey_IsRefused()
        {
            string account = "user" + Guid.NewGuid().ToString("N") + "@example.com";
            // Licence files sit beside the version folder; another account's file does not count
            // and stays.
            string other = Path.Combine(Path.GetDirectoryName(Application.UserAppDataPath), "other" + account + ".oslicense");
            File.WriteAllText(other, "key");
            try
            {
                Assert.False(LicensingManager.CheckIfLicenseAvailable(account, "Save to Google Docs"));
                Assert.True(File.Exists(other));
            }
            finally
            {
                File.Delete(other);
            }
        }
    }
}
