/*
 * One Jive server account: auto-update and ping contracts, per-area services, branding, server
 * details and identity strings.
 */
using System;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Interfaces.Services;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Interfaces
{
	public interface IJiveServiceProvider : IAutoUpdateProvider, IConnectable
	{
		IContentService ContentService { get; }
		IStreamsService StreamsService { get; }
		ISearchService SearchService { get; }
		IPlaceService PlaceService { get; }
		IFileService FileService { get; }
		IUserService UserService { get; }
		IAuthenticationService AuthenticationService { get; }

		Version ServiceVersion { get; }

		ISocialProvider SocialService { get; }
		string ProviderName { get; }
		string DisplayName { get; }
		string AccountName { get; }
		/// <summary>
		/// The same name is also declared in IConnectable; a single public implementation satisfies
		/// both.
		/// </summary>
		string InstanceName { get; }
		Uri ServerUri { get; }
		BrandingData BrandingData { get; }
		string GetEmailServerAddress();
		char[] IllegalSaveChars { get; }

		ServerInfo SbsServerInfo { get; }

		string UniqueId { get; }

		bool IsSupportsJiveIdInPlace { get; }

		bool IsDefinedBySettings(JiveAccountSettings account);

		/// <summary>
		/// This signature matches the DownloadFileAsync delegate, so the method group converts to
		/// it; validateCallback defaults to null, so callers may omit it.
		/// </summary>
		void DownloadFileAsync(Uri fileUri, string downloadPath, OperationHandle opHandle, Action<Exception> callback, Func<System.Net.WebResponse, bool> validateCallback = null);

		void LogOff(Action<Exception> callback);
	}
}
