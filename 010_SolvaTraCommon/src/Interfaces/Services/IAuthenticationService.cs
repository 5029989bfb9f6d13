/*
 * Authentication for one Jive account: cookies, basic credentials or an OAuth activation code are
 * each checked, with the outcome passed to onFinish as an Exception.
 */
using System;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Config.Notifications;

namespace SolvaTra.Common.Interfaces.Services
{
	public interface IAuthenticationService
	{
		LoginType LoginType { get; }

		void ValidateCookies(string cookies, Action<Exception> onFinish);

		void ValidateBasicCredentials(BasicCredentialsInfo credentials, Action<Exception> onFinish);

		void ActivateOAuth(string activationCode, Action<Exception> onFinish);

		JiveAccountSettings AccountSettings { get; }

		/// <summary>
		/// The callback carries no value; LoginType is the member here that exposes a result.
		/// </summary>
		void TryAcquireLoginType(bool withWindowsAuthentication, Action callback);

		void InitializeAccount(JiveAccountSettings account);

		void SetAccountSettings(JiveAccountSettings account);

		/// <summary>
		/// Raised with SaveAccountSettingsEventArgs when the account changes.
		/// </summary>
		event EventHandler<SaveAccountSettingsEventArgs> AccountChanged;
	}
}
