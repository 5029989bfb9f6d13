/*
 * Finds a default server URL in the Windows registry at construction and exposes it with an
 * optional forced login type. The constructor tries four sources in a fixed order and stops at the
 * first that yields an absolute URL: the DefaultServer ServerUrl value under CurrentUser, then
 * under LocalMachine, then a URL parsed from InstallerName under CurrentUser, then under
 * LocalMachine. Only the ServerUrl path reads a forced login type. If all four fail, Url and
 * ForceLoginType both stay null and only a debug message is logged.
 */
using System;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;

namespace SolvaTra.Common.Objects
{
	public class DefaultServerInfo
	{

		private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public DefaultServerInfo()
		{
			// User settings are checked before machine settings, so a per-user ServerUrl wins over
			// a machine-wide one.
			if (!ReadDefaultServer(RegHkey.CurrentUser))
			{
				if (!ReadDefaultServer(RegHkey.LocalMachine))
				{
					if (!ReadInstallerName(RegHkey.CurrentUser))
					{
						if (!ReadInstallerName(RegHkey.LocalMachine))
						{
							_log.Debug("There is no default server configured.");
						}
					}
				}
			}
		}

		public Uri Url { get; private set; }

		public LoginType? ForceLoginType { get; private set; }

		/// <summary>
		/// Returns true only when the ServerUrl value parses as an absolute URI. A missing value is
		/// passed to Uri.TryCreate, which returns false for null.
		/// </summary>
		private bool ReadDefaultServer(RegHkey rootHkey)
		{
			Uri defaultServerUrl;
			if (Uri.TryCreate(
					RegistryUtils.TryGetValue<string>(
						rootHkey, @"Software\Jive\DefaultServer",
						"ServerUrl",
						default(string)), UriKind.Absolute, out defaultServerUrl))
			{
				Url = defaultServerUrl;
				// Read from the same root key that supplied the URL, so user and machine login
				// settings never mix.
				ReadForceLoginType(rootHkey);
				return true;
			}
			return false;
		}

		/// <summary>
		/// An explicit ForceLoginType string takes precedence. "sso", "oauth" and "basic" are
		/// matched ignoring case; any other non-empty text leaves ForceLoginType null. The UseSSO
		/// flag is read only when ForceLoginType is empty, and only a value parsing as true sets
		/// SessionBased.
		/// </summary>
		private void ReadForceLoginType(RegHkey rootHkey)
		{
			var value = RegistryUtils.TryGetValue<string>(
				rootHkey, @"Software\Jive\DefaultServer",
				"ForceLoginType",
				default(string));
			if (!value.IsNullOrEmpty())
			{
				switch (value.ToLower())
				{
					case "sso":
						ForceLoginType = LoginType.SessionBased;
						break;
					case "oauth":
						ForceLoginType = LoginType.OAuth;
						break;
					case "basic":
						ForceLoginType = LoginType.Basic;
						break;
				}
			}
			else
			{
				bool useSso;
				if (bool.TryParse(
					RegistryUtils.TryGetValue<string>(
						rootHkey, @"Software\Jive\DefaultServer",
						"UseSSO",
						default(string)), out useSso)
					&& useSso)
					ForceLoginType = LoginType.SessionBased;
			}
		}

		/// <summary>
		/// Unlike ReadDefaultServer, this never sets ForceLoginType.
		/// </summary>
		private bool ReadInstallerName(RegHkey rootHkey)
		{
			Uri defaultServerUrl;
			if (Uri.TryCreate(
					ParseServerUrlFromInstallerName(
						RegistryUtils.TryGetValue<string>(
							rootHkey, @"Software\Jive\DefaultServer",
							"InstallerName",
							default(string))), UriKind.Absolute, out defaultServerUrl))
			{
				Url = defaultServerUrl;
				return true;
			}
			return false;
		}

		private static string ParseServerUrlFromInstallerName(string exeName)
		{
			if (!exeName.IsNullOrEmpty())
			{
				var exeNameTokens = exeName.Split('[', ']');
				if (exeNameTokens.Length >= 2)
				{
					var serverIdAndProtocol = exeNameTokens[1];
					if (!serverIdAndProtocol.IsNullOrEmpty())
					{
						var defaultProtocol = "http://";
						if (serverIdAndProtocol.StartsWith("#") ||
							serverIdAndProtocol.StartsWith("_"))
						{
							defaultProtocol = "https://";
							// Strips leading '#' characters first and then leading '_' characters,
							// so a prefix such as "#_" is fully removed.
							serverIdAndProtocol = serverIdAndProtocol.TrimStart('#').TrimStart('_');
						}

						// '@' is turned into '%' before Rfc3986.Decode, so percent escapes can be
						// written in the installer name with '@' in place of '%'.
						return defaultProtocol + Rfc3986.Decode(serverIdAndProtocol.Replace('@', '%'));
					}
				}
			}
			return null;
		}
	}
}
