using System;

namespace LicensingCommon
{
    [Serializable]
    public class LicenseKey
    {
        public LicenseKey()
        { }

        public LicenseKey(string activationIdentity,
            DateTime licenseExpirationDate, LicenseType licenseType)
        {
            this.ActivationIdentity = activationIdentity.ToLower();
            this.LicenseExpirationDate = licenseExpirationDate;
            this.LicenseType = licenseType;
        }

        public string ActivationIdentity { get; set; }

        public DateTime LicenseExpirationDate { get; set; }

        public LicenseType LicenseType { get; set; }

        /// <summary>Date the key was issued; evaluation and community terms run from it.</summary>
        public DateTime LicenseDate { get; set; }

    }
}
