using System;
using System.Text;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Describes an available release: its version, the installer URL and the MD5 of that
	/// installer.
	/// </summary>
	public class RssVersionDetails
	{
		public RssVersionDetails(Version version, string msiUrl, string msiMd5)
		{
			Version = version;
			MsiUrl = msiUrl;
			MsiMd5 = msiMd5;
		}

		public Version Version { get; set; }

		public string MsiUrl { get; set; }

		public string MsiMd5 { get; set; }

		/// <summary>
		/// For example, version 1.2 with URL "u" and hash "h" gives "RssVersionDetail Object -
		/// Version: 1.2, MsiUrl: u, MsiMd5: h.".
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("RssVersionDetail Object - ");
			sb.Append("Version: ");
			sb.Append(this.Version);
			sb.Append(", MsiUrl: ");
			sb.Append(this.MsiUrl);
			sb.Append(", MsiMd5: ");
			sb.Append(this.MsiMd5);
			sb.Append(".");
			return sb.ToString();
		}
	}
}
