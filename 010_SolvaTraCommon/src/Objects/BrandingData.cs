/*
 * Carries one provider's branding values (background color, logo, dark icon and favicon URLs) with
 * a LastUpdateTime number, and writes them all into one line of text.
 */
using System;

namespace SolvaTra.Common.Objects
{
    public sealed class BrandingData
    {
        public string ProviderUniqueId { get; set; }
        public string BackColor { get; set; }
        public string LogoUrl { get; set; }
        public string DarkIconUrl { get; set; }
        public string FaviconUrl { get; set; }
        public long LastUpdateTime { get; set; }

        public override string ToString()
        {
            // The favicon value is labelled 'Favicon' in the output, not with the full property
            // name.
            return String.Format("ProviderUniqueId: {0}, BackColor: {1}, LogoUrl: {2}, DarkIconUrl: {3}, Favicon: {4}, LastUpdateTime: {5}", ProviderUniqueId, BackColor, LogoUrl, DarkIconUrl, FaviconUrl, LastUpdateTime);
        }
    }
}
