namespace IxriVia.Properties
{
    /// <summary>
    /// The add-in's settings (application scope: the host's .config sets them): the
    /// address of the web and image search service that the search form asks for pictures.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SearchServiceUrl
        {
            get { return (string)this["SearchServiceUrl"]; }
        }
    }
}
