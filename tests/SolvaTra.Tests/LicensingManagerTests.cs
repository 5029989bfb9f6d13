using System;
using SolvaTra.Common.Licensing;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class LicensingManagerTests
    {
        /// <summary>
        /// The licence folder is cut at a hidden marker (README, "Where hidden strings stop a
        /// job"): the check stops with an error there and grants nothing.
        /// </summary>
        [Fact]
        public void CheckIfLicenseAvailable_StopsAtTheHiddenLicenceFolder()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => LicensingManager.CheckIfLicenseAvailable("ann@example.com", "Save to Google Docs"));
        }
    }
}
