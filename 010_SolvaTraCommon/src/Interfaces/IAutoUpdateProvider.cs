/*
 * Contract for reading update RSS details and downloading a new version to a path.
 */
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
	public interface IAutoUpdateProvider
	{
		RssVersionDetails GetAutoUpdateRss();

		void DownloadNewVersion(string url, string downloadPath);
	}
}
