using System;

namespace LicensingCommon
{
    public class SolvaTraLicense
    {
        public SolvaTraLicense()
        {
            this.Company = string.Empty;
        }

        public string ActivationIdentity { get; set; }

        public ActivationIdentityTypeEnum ActivationIdentityType { get; set; }

        public string Company { get; set; }

        public int Id { get; set; }

        public DateTime LicenseCreatedDate { get; set; }

        public DateTime LicenseExperationDate { get; set; }

        public int Licenses { get; set; }

        public LicenseType LicenseType { get; set; }

        public int Provider { get; set; }
    }
}
