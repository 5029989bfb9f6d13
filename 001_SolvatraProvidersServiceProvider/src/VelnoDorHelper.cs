namespace Solvatra.Providers.ServiceProviders.VelnoDor
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Xml.Linq;
	using SolvaTra.Common.Config;
	using SolvaTra.Common.Log;
	using SolvaTra.Common.Objects;
	using SolvaTra.Common.Utilities;
	using Solvatra.Providers.ServiceProviders.VelnoDor.UIManager.LicenseMessageBox;
	using LicensingHelperNew;
	/// <summary>
	/// Static Class implementing all important constants, methods and configurations of 
	/// VelnoDor solvatra provider implementation.
	/// </summary>
	internal static class VelnoDorHelper
	{
		/// <summary>
		/// Constant value of VelnoDor provider name.
		/// </summary>
		public const string ProviderName = "VelnoDor";

		/// <summary>
		/// Product code used for license checks and activation.
		/// </summary>
		private const int LicenseProductCode = 177;

		/// <summary>
		/// Licensing user used for license checks and activation.
		/// </summary>
		private static readonly LicensingUser licensingUser = new LicensingUser(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1324), Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1368));

		/// <summary>
		/// Indicates whether an expired license message was already handled.
		/// </summary>
		private static bool licenseMessageShown;

		/// <summary>
		/// Static Class implementing all custom config setting values and methods for VelnoDor solvatra provider implementation.
		/// </summary>
		public static class CustomConfig
		{
			/// <summary>
			/// Cached custom configuration values.
			/// </summary>
			private static Dictionary<string, string> values;

			/// <summary>
			/// Property holding VelnoDor username setting value.
			/// </summary>
			public static string UserName
			{
				get
				{
					if (Values.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1388)))
					{
						return Values[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1420)];
					}

					// Returns null, not an empty string, when the setting is absent.
					return null;
				}
			}

			/// <summary>
			/// Property holding VelnoDor password setting value.
			/// </summary>
			public static string Password
			{
				get
				{
					if (Values.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1452)))
					{
						// The stored value is Base64 encrypted text and is decrypted on every
						// read. It is not cached in plain form.
						return SolvaTraEncryption.DecryptFromBase64String(Values[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1496)], false);
					}

					return null;
				}
			}

			/// <summary>
			/// Property holding VelnoDor Oauth signature setting value.
			/// </summary>
			public static string OAuthSignature
			{
				get
				{
					if (Values.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1540)))
					{
						// This setting is also stored encrypted and is decrypted on each read.
						return SolvaTraEncryption.DecryptFromBase64String(Values[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1590)], false);
					}

					return null;
				}
			}

			/// <summary>
			/// Property holding initial snapshot delay setting value.
			/// </summary>
			public static TimeSpan InitialSnapshotDelay
			{
				get
				{
					TimeSpan timespan;
					if (Values.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1640))
						&& TimeSpan.TryParse(Values[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1676)], out timespan))
					{
						return timespan;
					}

					// Used when the setting is missing or not parseable as a TimeSpan, and gives
					// 10 minutes.
					return new TimeSpan(0, 10, 0);
				}
			}

			/// <summary>
			/// Property holding initial full snapshot delay setting value.
			/// </summary>
			public static TimeSpan InitialFullSnapshotDelay
			{
				get
				{
					TimeSpan timespan;
					if (Values.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1712))
						&& TimeSpan.TryParse(Values[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1746)], out timespan))
					{
						return timespan;
					}

					// Default of 15 minutes when the setting is missing or unparseable.
					return new TimeSpan(0, 15, 0);
				}
			}

			/// <summary>
			/// Property holding the interval for every full snapshot setting value.
			/// </summary>
			public static TimeSpan FullSnapshotInterval
			{
				get
				{
					TimeSpan timespan;
					if (Values.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1780))
						&& TimeSpan.TryParse(Values[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1824)], out timespan))
					{
						return timespan;
					}

					// Default of 1 minute when the setting is missing or unparseable.
					return new TimeSpan(0, 1, 0);
				}
			}

			/// <summary>
			/// Property holding the polling interval setting value.
			/// </summary>
			public static TimeSpan PollingInterval
			{
				get
				{
					TimeSpan timespan;
					if (Values.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1868))
						&& TimeSpan.TryParse(Values[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1924)], out timespan))
					{
						return timespan;
					}

					// Default of 15 seconds when the setting is missing or unparseable.
					return new TimeSpan(0, 0, 15);
				}
			}

			/// <summary>
			/// Property holding the interval for shared folder changes check setting value.
			/// </summary>
			public static TimeSpan SharedFolderChangesCheckInterval
			{
				get
				{
					TimeSpan timespan;
					if (Values.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1980))
						&& TimeSpan.TryParse(Values[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2032)], out timespan))
					{
						return timespan;
					}

					// Default of 1 minute when the setting is missing or unparseable.
					return new TimeSpan(0, 1, 0);
				}
			}

			/// <summary>
			/// Property holding the value that indicates the transfer timeout to DCDN server.
			/// </summary>
			public static int TransferTimeout
			{
				get
				{
					int timeoutValue;
					if (Values.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2084))
						&& int.TryParse(Values[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2116)], out timeoutValue))
					{
						return timeoutValue;
					}

					// Default when the setting is missing or is not a whole number. Zero and
					// negative values that parse are returned as they are.
					return 600000;
				}
			}

			/// <summary>
			/// Property holding the value of IsForceEnterLicenseKey for testing values.
			/// </summary>
			public static bool IsForceEnterLicenseKey
			{
				get
				{
					bool forceEnterLicenseKey;
					if (Values.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2148))
						&& bool.TryParse(Values[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2184)], out forceEnterLicenseKey))
					{
						return forceEnterLicenseKey;
					}

					// Defaults to false, so the override only applies when the setting parses as
					// true.
					return false;
				}
			}

			/// <summary>
			/// Parses the configuration settings as key/values.
			/// </summary>
			private static Dictionary<string, string> Values
			{
				get
				{
					// The settings are read and parsed once per process and then cached, even when
					// the result is empty. Later configuration changes are not seen until restart.
					if (values == null)
					{
						// A null or empty configuration string is not an error. It leaves the
						// cache empty, and each property then returns null or its built-in
						// default.
						var xmlString = ConfigManager.GetCustomConfiguration(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2220));
						values = new Dictionary<string, string>();
						if (!string.IsNullOrEmpty(xmlString))
						{
							try
							{
								// Any parse failure, including duplicate element names that make
								// ToDictionary throw, leaves values as the empty dictionary
								// created above, so every setting falls back to its default.
								XDocument doc = XDocument.Parse(xmlString);
								if (doc.Root != null)
								{
									Func<XElement, string> keySelector;
									keySelector = o => o.Name.LocalName;
									// Each child element of the root becomes one entry, keyed by
									// its local name with namespaces dropped, and its text is the
									// value. Nested markup is flattened into the value text.
									values = doc.Root.Elements().ToDictionary(keySelector, o => o.Value);
								}
							}
							catch (Exception e)
							{
								LoggerManager.Logger.Warn(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2276), Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2468), e);
							}
						}
					}

					return values;
				}
			}
		}

		/// <summary>
		/// Gets the space id of a file.
		/// </summary>
		/// <param name="o"> SolvaTraFileMetadata object to read</param>
		/// <returns> SpaceId of VelnoDor file </returns>
		public static string GetSpaceId(this SolvaTraFileMetadata o)
		{
			ArgChecker.AssertArgNotNull(o, Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(88));
			// The space id attribute is required on files. Unlike the folder overload, there is no
			// fallback to the unique id.
			return o.Attributes[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(116)].ToString();
		}

		/// <summary>
		/// Gets the shared space id of a folder.
		/// </summary>
		/// <param name="o"> SolvaTraFolder object to read</param>
		/// <returns> SpaceId of VelnoDor folder </returns>
		public static string GetSpaceId(this SolvaTraFolder o)
		{
			ArgChecker.AssertArgNotNull(o, Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(136));
			if (o.Attributes.ContainsKey(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(152)))
			{
				return o.Attributes[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(172)].ToString();
			}
			else if (o.UniqueId.Contains(';')) // the space id attribute may be missing, then it is taken from the unique id
			{
				var temp = o.UniqueId.Split(';');
				return temp[0];
			}

			// A folder with neither the attribute nor a semicolon in its unique id has no space id
			// that can be derived.
			throw new InvalidOperationException(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(192));
		}

		/// <summary>
		/// Gets the version of a file.
		/// </summary>
		/// <param name="o"> SolvaTraFileMetadata object to read</param>
		/// <returns> version of VelnoDor file </returns>
		public static string GetVersion(this SolvaTraFileMetadata o)
		{
			// There is no null check here, unlike GetSpaceId, so a null item fails on the
			// Attributes access.
			return o.Attributes[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(348)].ToString();
		}

		/// <summary>
		/// Checks the license of the given account and shows the matching license dialogs.
		/// </summary>
		/// <param name="account">Account to check the license for</param>
		/// <param name="showMessages">True if the dialogs are requested by the user</param>
		/// <returns>Returns if license is valid</returns>
		public static bool CheckLicense(string account, bool showMessages)
		{
			string licenseAccount = account;
			// The license is checked and activated against the account extended by this fixed
			// suffix, not the bare account name.
			licenseAccount += Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(368);
			Action openPurchasePage;
			Action openHomePage;

			LoggerManager.Logger.Info(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(412), licenseAccount);

			LicensingManager.LicenseState state;
			try
			{
				// A failing license query means unlicensed, with no dialog, whatever showMessages
				// is.
				state = LicensingManager.CheckIfLicenseAvailable(licenseAccount, licensingUser, LicenseProductCode);
			}
			catch (Exception e)
			{
				LoggerManager.Logger.Error(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(520), e);
				return false;
			}

			// This override is checked only after the license query has run, so a failing query
			// still logs an error and returns false first. When the override is set, no dialog is
			// shown and a valid license still counts as unlicensed.
			if (CustomConfig.IsForceEnterLicenseKey)
			{
				LoggerManager.Logger.Info(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(726));
				return false;
			}

			// These actions only start the external pages when a dialog invokes them.
			openPurchasePage = () =>
			     Process.Start(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1124));
			openHomePage = () =>
			     Process.Start(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(1200));

			LoggerManager.Logger.Info(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(846), state);

			switch (state)
			{
				case LicensingManager.LicenseState.ActiveLicense:
				case LicensingManager.LicenseState.ActiveTrial:
					// Active licences and active trials are accepted. The
					// confirmation is shown only on user request.
					if (showMessages)
					{
						MessageBoxHandler.ShowInfo(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(958));
					}

					return true;
				case LicensingManager.LicenseState.NoLicense:
					{
						var result = false;
						if (showMessages)
						{
							// The result is captured by the activate and cancel callbacks and read
							// after ShowDialog returns. If the user closes the dialog without
							// either callback, it stays false.
							NoLicenseMessageBox.ShowDialog(openPurchasePage, () =>
		                                                           {
		                                                               try
		                                                               {
		                                                                   // The license counts as activated only when an
		                                                                   // expiration date comes back. A null date is treated
		                                                                   // as a failed activation and a warning is shown.
		                                                                   DateTime? expirationDate = LicensingManager.ActivateLicense(licenseAccount, licensingUser, true, LicenseProductCode);
		                                                                   if (expirationDate.HasValue)
		                                                                   {
		                                                                       MessageBoxHandler.ShowInfo(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(52934), expirationDate.Value.ToShortDateString());
		                                                                       result = true;
		                                                                   }
		                                                                   else
		                                                                   {
		                                                                       MessageBoxHandler.ShowWarn(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(53066));
		                                                                       result = false;
		                                                                   }
		                                                               }
		                                                               catch (Exception e)
		                                                               {
		                                                                   LoggerManager.Logger.Error(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(53180), e);
		                                                                   MessageBoxHandler.ShowError(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(53354), e.Message);
		                                                                   result = false;
		                                                               }
		                                                           }, openHomePage, () =>
		                                                              {
		                                                                  result = false;
		                                                              });
						}

						return result;
					}

				case LicensingManager.LicenseState.ExpiredTrial:
					if (showMessages)
					{
						bool doNotShowAgain;
						TrialExpiredMessageBox.ShowDialog(openPurchasePage, openHomePage, () =>
		                                                          {
		                                                          }, false, out doNotShowAgain);
					}
					else if (!licenseMessageShown && !ConfigManager.IsSettingTrue(ConfigManager.SettingName.UserDisabledShowTrialExpired))
					{
						bool doNotShowAgain;
						TrialExpiredMessageBox.ShowDialog(openPurchasePage, openHomePage, () =>
		                                                          {
		                                                          }, true, out doNotShowAgain);
						// The opt-out choice is only ever stored as true. Clearing the box does
						// not reset a stored opt-out.
						if (doNotShowAgain)
						{
							ConfigManager.SetSetting(ConfigManager.SettingName.UserDisabledShowTrialExpired, doNotShowAgain.ToString());
						}
					}

					// This flag is set on both paths, including user-requested ones, so a later
					// automatic check in the same process shows no expired dialog.
					licenseMessageShown = true;
					return false;
				case LicensingManager.LicenseState.ExpiredLicense:
					if (showMessages)
					{
						bool doNotShowAgain;
						LicenseExpiredMessageBox.ShowDialog(openPurchasePage, openHomePage, () =>
		                                                            {
		                                                            }, false, out doNotShowAgain);
					}
					else if (!licenseMessageShown && !ConfigManager.IsSettingTrue(ConfigManager.SettingName.UserDisabledShowLicenseExpired))
					{
						bool doNotShowAgain;
						LicenseExpiredMessageBox.ShowDialog(openPurchasePage, openHomePage, () =>
		                                                            {
		                                                            }, true, out doNotShowAgain);
						if (doNotShowAgain)
						{
							ConfigManager.SetSetting(ConfigManager.SettingName.UserDisabledShowLicenseExpired, doNotShowAgain.ToString());
						}
					}

					licenseMessageShown = true;
					return false;
			}

			// Any license state not handled above counts as unlicensed and shows nothing.
			return false;
		}

		/// <summary>
		/// Class implementing all important HTTP request elements of VelnoDor WEB API
		/// </summary>
		public static class OAuthToken
		{
			/// <summary>
			/// Name of the token value in the OAuth token request
			/// </summary>
			private const string TokenName = "Token";

			/// <summary>
			/// Name of the token secret value in the OAuth token request
			/// </summary>
			private const string TokenSecretName = "TokenSecret";

			/// <summary>
			/// Regular expression for parsing OAuth token request
			/// </summary>
			private static readonly Regex TokenRegex = new Regex(string.Format(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2842), Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2906), Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2920)), RegexOptions.Compiled);

			/// <summary>
			/// Checks if OAuth token request is valid
			/// </summary>
			/// <param name="o">String object to check if OAuth token request is valid</param>
			/// <returns> True if OAuth token request is valid </returns>
			public static bool IsValid(string o)
			{
				ArgChecker.AssertArgNotNullOrEmpty(o, Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2524));
				// The input must be non-empty. Otherwise this only reports whether the pattern
				// matches.
				return TokenRegex.IsMatch(o);
			}

			/// <summary>
			/// Parses OAuth token request into Token and TokenSecret
			/// </summary>
			/// <param name="o">String object to parse OAuth token request</param>
			/// <param name="token">Token returned from OAuth token request</param>
			/// <param name="tokenSecret">TokenSecret returned from OAuth token request</param>
			public static void Parse(string o, out string token, out string tokenSecret)
			{
				ArgChecker.AssertArgNotNullOrEmpty(o, Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2544));
				var match = TokenRegex.Match(o);
				// Unlike IsValid, a string that does not match throws instead of returning false.
				if (!match.Success)
				{
					throw new InvalidOperationException(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2564));
				}

				// Both values come from named groups of the same pattern that IsValid uses, so a
				// string accepted by IsValid always parses.
				token = match.Groups[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2688)].Value;
				tokenSecret = match.Groups[Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2702)].Value;
			}

			/// <summary>
			/// Generates string of OAuth token request from token and tokenSecret
			/// </summary>
			/// <param name="o">String token parameter returned from OAuth request</param>
			/// <param name="tokenSecret">String of tokenSecret parameter returned from OAuth request</param>
			///  <returns> String of OAuth token request </returns>
			public static string Build(string o, string tokenSecret)
			{
				ArgChecker.AssertArgNotNullOrEmpty(o, Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2728));
				ArgChecker.AssertArgNotNullOrEmpty(tokenSecret, Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2742));
				// Both parts must be non-empty so that the built string can be parsed back by
				// Parse.
				return string.Format(Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2768), Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2802), o, Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(2816), tokenSecret);
			}
		}

		/// <summary>
		/// Class implementing the link value for VelnoDor WEB API
		/// </summary>
		public static class LinkFields
		{
			/// <summary>
			/// The url field of VelnoDor WEB API json
			/// </summary>
			public const string Url = "Url";
		}

		/// <summary>
		/// Class implementing all important values of file and folder for VelnoDor WEB API
		/// </summary>
		public static class ItemFields
		{
			/// <summary>
			/// The IsFavorite field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string IsFavorite = "IsFavorite";

			/// <summary>
			/// The IsReadOnly field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string IsReadOnly = "IsReadOnly";

			/// <summary>
			/// The CreatedDate field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string CreatedDate = "CreatedDate";

			/// <summary>
			/// The Tags field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string Tags = "Tags";

			/// <summary>
			/// The SpaceId field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string SpaceId = "_spaceId";

			/// <summary>
			/// The SpaceName field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string SpaceName = "SpaceName";

			/// <summary>
			/// The SpaceOwnerName field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string SpaceOwnerName = "SpaceOwnerName";

			/// <summary>
			/// The FolderId field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string FolderId = "FolderId";

			/// <summary>
			/// The Description field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string Description = "Description";

			/// <summary>
			/// The Modifier field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string Modifier = "Modifier";

			/// <summary>
			/// The Status field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string Status = "Status";

			/// <summary>
			/// The Version field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string Version = "Version";

			/// <summary>
			/// The LockManager field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string LockManager = "LockManager";

			/// <summary>
			/// The Editors field of VelnoDor WEB API file and folder json
			/// </summary>
			public const string Editors = "Editors";
		}

		/// <summary>
		/// Class implementing all important values of folder for VelnoDor WEB API
		/// </summary>
		public static class FolderFields
		{
			/// <summary>
			/// The IsInternal field of VelnoDor WEB API folder json
			/// </summary>
			public const string IsInternal = "IsInternal";

			/// <summary>
			/// The IsSystemFolder field of VelnoDor WEB API folder json
			/// </summary>
			public const string IsSystemFolder = "IsSystemFolder";

			/// <summary>
			/// The spaceId field of VelnoDor WEB API folder json
			/// </summary>
			public const string SpaceId = "_spaceId";

			/// <summary>
			/// The Url field of VelnoDor WEB API folder json
			/// </summary>
			public const string Url = "Url";
		}

		/// <summary>
		/// Static class holding static string values for HTTP ROOT request
		/// </summary>
		public static class Urls
		{
			/// <summary>
			/// Root URL of VelnoDor WEB API server
			/// </summary>
			public const string Root = "http://www.teamspace.example/office";

			/// <summary>
			/// URL of the license purchase page
			/// </summary>
			public const string PurchaseLicense = "https://www.teamspace.example/home/purchaselicense?vendor=1";
		}

		/// <summary>
		/// Holds data of the last request from solvatra filesystem calls
		/// </summary>
		public class LastRequestInfo
		{
			/// <summary>
			/// Request Id of last request from solvatra filesystem calls
			/// </summary>
			private string requestId;

			/// <summary>
			/// Contacts of last request from solvatra filesystem calls
			/// </summary>
			private SolvaTraContact[] contacts;

			/// <summary>
			/// Gets or sets the request id of the last solvatra filesystem call
			/// </summary>
			public string RequestId
			{
				get
				{
					return requestId;
				}

				set
				{
					requestId = value;
				}
			}

			/// <summary>
			/// Gets or sets the contacts of the last solvatra filesystem call
			/// </summary>
			public SolvaTraContact[] Contacts
			{
				get
				{
					return contacts;
				}

				set
				{
					contacts = value;
				}
			}
		}
	}
}
