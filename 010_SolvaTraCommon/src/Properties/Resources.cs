/*
 * Hands out the library's embedded images through one resource manager that is created only when
 * first needed.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace SolvaTra.Common.Properties
{
    /// <summary>
    /// The images of SolvaTra.Common, read from Properties/Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is built on first access and reused after that. The name must match
                // the embedded resource.
                return _resourceManager ?? (_resourceManager = new ResourceManager("SolvaTra.Common.Properties.Resources", typeof(Resources).Assembly));
            }
        }

        /// <summary>
        /// While Culture is null, GetObject uses the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static Bitmap track_changes_16x16
        {
            get { return (Bitmap)ResourceManager.GetObject("track_changes_16x16", Culture); }
        }
    }
}
