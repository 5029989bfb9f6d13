/*
 * Builds the product-wide settings once from an XML file beside the add-in: the private
 * constructor sets the defaults, and Load overrides each one with its element when the file has
 * it. ConfigManager keeps the result in a Lazy, so the file is read on first use of
 * GlobalConfiguration. The private setters mean values can only change inside Load.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config
{
    /// <summary>
    /// The product-wide configuration: GlobalConfiguration.xml beside the add-in, with one element
    /// per property; a missing file or element keeps the default.
    /// </summary>
    public sealed class GlobalConfigurationManager
    {
        public const string FileName = "GlobalConfiguration.xml";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// How the file browser groups accounts: by user name, then service (BestFit); services
        /// only; or a single user's folders directly.
        /// </summary>
        public enum FileBrowserModeType
        {
            BestFit,
            OnlyServices,
            SingleUser
        }

        /// <summary>
        /// Private so that Load is the only place instances are made; these defaults are what
        /// callers see when the file or an element is absent.
        /// </summary>
        private GlobalConfigurationManager()
        {
            ProductDisplayName = "SolvaTra";
            ShowEula = true;
            ShowWhatsNew = true;
            ShowFilterBoxInFileBrowser = true;
            FileBrowserMode = FileBrowserModeType.BestFit;
        }

        public string ProductDisplayName { get; private set; }

        public bool ShowEula { get; private set; }

        public bool ShowWhatsNew { get; private set; }

        public bool ShowFilterBoxInFileBrowser { get; private set; }

        public FileBrowserModeType FileBrowserMode { get; private set; }

        /// <summary>
        /// The assembly and type of an optional add-in resources provider; null for none.
        /// </summary>
        public string AddinResourcesTypeAssemblyFullName { get; private set; }

        public string AddinResourcesTypeFullName { get; private set; }

        internal static GlobalConfigurationManager Load()
        {
            var configuration = new GlobalConfigurationManager();
            string path = CommonUtils.ConvertToFullPath(FileName);
            // A missing file gives the defaults and logs nothing.
            if (!System.IO.File.Exists(path))
                return configuration;

            // If any read throws, the error is logged and the partly filled object is still
            // returned: properties assigned before the failure keep the file's values, and later
            // ones keep their defaults.
            try
            {
                XElement root = XDocument.Load(path).Root;
                // The ?? keeps "SolvaTra" when the lookup yields null.
                configuration.ProductDisplayName = root.GetElementVal("ProductDisplayName") ?? configuration.ProductDisplayName;
                configuration.ShowEula = root.GetElementBoolVal("ShowEula", configuration.ShowEula);
                configuration.ShowWhatsNew = root.GetElementBoolVal("ShowWhatsNew", configuration.ShowWhatsNew);
                configuration.ShowFilterBoxInFileBrowser = root.GetElementBoolVal("ShowFilterBoxInFileBrowser", configuration.ShowFilterBoxInFileBrowser);
                // Checked first so the enum is parsed only when there is a value; otherwise the
                // mode stays BestFit.
                if (root.ElementHasValue("FileBrowserMode"))
                    configuration.FileBrowserMode = root.GetElementEnumVal<FileBrowserModeType>("FileBrowserMode");
                // These two have no fallback, so they stay null when their elements are absent.
                configuration.AddinResourcesTypeAssemblyFullName = root.GetElementVal("AddinResourcesTypeAssemblyFullName");
                configuration.AddinResourcesTypeFullName = root.GetElementVal("AddinResourcesTypeFullName");
            }
            catch (Exception ex)
            {
                _log.Error("Cannot read global configuration " + path, ex);
            }

            return configuration;
        }
    }
}
