namespace LicensingHelperNew.Properties
{
    /// <summary>
    /// Settings of the licence client: the address of the licence web service. It points at this
    /// machine, where the licence service stand-in (stubs/LicenseServer) listens.
    /// </summary>
    public sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.SpecialSetting(System.Configuration.SpecialSetting.WebServiceUrl)]
        [System.Configuration.DefaultSettingValue("http://127.0.0.1:8731/LicenseService.asmx")]
        public string LicensingHelperNew_LicenserService_LicenseService
        {
            get { return (string)this["LicensingHelperNew_LicenserService_LicenseService"]; }
        }
    }
}
