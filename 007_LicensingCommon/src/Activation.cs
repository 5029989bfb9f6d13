namespace LicensingCommon
{
    public class Activation
    {
        public ActivationIdentityTypeEnum ActivationIdentityType { get; set; }

        public string ClientActivationIdentity { get; set; }

        public SolvaTraLicense License { get; set; }

        public int ProviderId { get; set; }
    }
}
