/*
 * Provides branding colors and images, either as current properties or looked up by provider id.
 */
using SolvaTra.Common.Objects;
using System.Collections.Generic;
using System.Drawing;

namespace SolvaTra.Common.Interfaces
{
	public interface IBrandingManager
	{
		Color BackColor { get; }
		Image LogoImage { get; }
		Image DarkIconImage { get; }
		Image PoweredByImage { get; }

		Image GetDarkIcon(string providerId);

		Color GetBackColor(string providerId);

		Image GetLogoImage(string providerId);

		/// <summary>
		/// Takes branding data plus images keyed by BrandingObjectName; ClearForceBranding is its
		/// counterpart.
		/// </summary>
		void ForceBranding(BrandingData brandingData, Dictionary<BrandingObjectName, Image> brandingImages);

		void ClearForceBranding();
	}
}
