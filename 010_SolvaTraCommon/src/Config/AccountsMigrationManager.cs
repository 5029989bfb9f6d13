/*
 * Reads two legacy XML settings files from the application data folder and turns the Jive server
 * accounts and the Facebook, LinkedIn and Twitter accounts they hold into account settings
 * objects. It then writes them all into one new accounts file. MigrateAccounts drives the flow: it
 * calls the Jive reader and then the social reader, each of which reports through an out flag
 * whether its file failed to load. It merges the two lists, saves the result, and deletes only the
 * old files that were read without error. Jive accounts are deduplicated by server address, and
 * their priorities are normalised so that at most one ends at priority 0. A failure anywhere in
 * MigrateAccounts is logged and yields an empty handler instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config
{
    /// <summary>
    /// Handles migration from the old 1.3 outlook user settings file and social settings file into the new accounts file.
    /// </summary>
    internal static class AccountsMigrationManager
    {
        /// <summary>
        /// Both old file names are combined with CommonUtils.AppDataPath, so the migration looks
        /// for them only in that one folder.
        /// </summary>
        private const string _oldUserSettingsFileName = "Solvatra-UserSettings.config";
        private const string _oldSocialSettingsFileName = "SocialSettings.xml";
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Migrates the old user settings file and social settings file to the new accounts file.
        /// </summary>
        /// <param name="path">The path to the new accounts file. (Not the old user or social settings files)</param>
        /// <returns>The accounts in the new account file.</returns>
        public static AccountsUserSettingsXmlHandler MigrateAccounts (string path)
        {
            // Any exception in this block, including the IOException raised when saving fails, is
            // caught below, so callers receive a fresh handler rather than an exception.
            try
            {
                _log.Info("Running accounts migration.");
                var accountsFile = new AccountsUserSettingsXmlHandler();
                bool jiveReadFailed, socialReadFailed;
                var jiveAccounts = MigrateJiveAccounts(out jiveReadFailed);
                var socialAccounts = MigrateSocialAccounts(out socialReadFailed);
                // Accounts is assigned only when something was found; with no old accounts the
                // handler keeps whatever a new instance starts with, and it is still saved to
                // path.
                if (jiveAccounts.Count > 0 || socialAccounts.Count > 0)
                {
                    // Social accounts come first, followed by the Jive accounts upcast to
                    // AccountSettings; for example, one Facebook and two Jive accounts give
                    // [Facebook, Jive, Jive].
                    accountsFile.Accounts = socialAccounts.Concat(jiveAccounts.Cast<AccountSettings>()).ToArray();
                }
                // Saving happens before any delete, so an old file is removed only once the new
                // file has been written.
                if (!accountsFile.Save(path))
                {
                    throw new IOException("The migrated accounts file could not be saved.");
                }
                // File.Delete does not throw when the file is absent, so a missing old file does
                // not abort the migration. An old file that could not be read in full is kept, so
                // the accounts it still holds are not lost.
                if (!jiveReadFailed)
                {
                    File.Delete(GetUserSettingConfigPath());
                }
                if (!socialReadFailed)
                {
                    File.Delete(GetSocialSettingConfigPath());
                }
                return accountsFile;
            }
            catch (Exception e)
            {
                // The logged path is the new accounts file, not either old file.
                _log.ErrorFormatEx("Failed saving a migrated account config file to path: {0}", e, path);
            }
            // Reached only after an exception.
            return new AccountsUserSettingsXmlHandler();
        }

        #region Jive accounts

        /// <summary>
        /// Returns an empty list when the old file does not exist; readFailed becomes true only
        /// when the file exists but loading or processing it throws.
        /// </summary>
        private static List<JiveAccountSettings> MigrateJiveAccounts(out bool readFailed)
        {
            readFailed = false;
            var returnList = new List<JiveAccountSettings>();
            string oldUserSettingsPath = GetUserSettingConfigPath();
            if (File.Exists(oldUserSettingsPath))
            {
                try
                {
                    XDocument xDoc;
                    using (StreamReader sr = File.OpenText(oldUserSettingsPath))
                    {
                        xDoc = XDocument.Load(sr);
                    }
                    if (xDoc != null)
                    {
                        // Descendants searches at any depth, so Account elements are found
                        // wherever they sit in the old document.
                        IEnumerable<XElement> accounts = xDoc.Descendants("Account");
                        foreach (XElement account in accounts)
                        {
                            bool addJive = false;
                            // An Account without an AccountName value is skipped entirely.
                            if (account.ElementHasValue("AccountName"))
                            {
                                var newAccount = new JiveAccountSettings
                                {
                                    UserName = account.GetElementValueOrNull("AccountName")
                                };
                                XElement oldCustomProps = account.Element("CustomProperties");
                                // Without a CustomProperties element holding a CredentialsDomain,
                                // addJive stays false and the account is dropped.
                                if (oldCustomProps != null && oldCustomProps.ElementHasValue("CredentialsDomain"))
                                {
                                    // A missing AccountPriority gives priority 1, the same value
                                    // used as the parse fallback.
                                    newAccount.Priority = oldCustomProps.ElementHasValue("AccountPriority") ? oldCustomProps.GetElementIntVal("AccountPriority", 1) : 1;
                                    // A missing AccountEnabled element gives false; the true
                                    // fallback applies only when the element exists.
                                    newAccount.Enabled = oldCustomProps.ElementHasValue("AccountEnabled") && oldCustomProps.GetElementBoolVal("AccountEnabled", true);
                                    string oldCredDomain = oldCustomProps.GetElementValueOrNull("CredentialsDomain");
                                    // new Uri inside StripServicesFromUrl throws on a malformed
                                    // domain, which ends processing of the whole file through the
                                    // catch below, not just this account.
                                    Uri credDomainUri = StripServicesFromUrl(oldCredDomain);
                                    if (!credDomainUri.IsNullOrEmpty())
                                    {
                                        newAccount.ServerAddress = credDomainUri;
                                        // UniqueId is built from the raw CredentialsDomain text,
                                        // including any /__services suffix, not from the stripped
                                        // Uri.
                                        newAccount.UniqueId = "Jive\\" + oldCredDomain;
                                        addJive = true;
                                        // The credentials are assigned and then asked to read
                                        // their stored credentials.
                                        CredentialsInfo credentials = MigrateJiveAccountCredentials(oldCustomProps, credDomainUri, newAccount.UserName);
                                        if (credentials != null)
                                        {
                                            newAccount.Credentials = credentials;
                                            newAccount.Credentials.ReadStoredCredentials();
                                        }
                                    }
                                }
                                // Uri's == compares by value, so when two entries resolve to the
                                // same server address, only the first is kept.
                                if (addJive && !returnList.Any(a => a.ServerAddress == newAccount.ServerAddress))
                                {
                                    returnList.Add(newAccount);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A parse error keeps the accounts collected before the failure, and they
                    // still go through the priority fix; the old file is kept.
                    _log.ErrorFormatEx("Error reading old (outlook 1.3) user settings file from path: {0}", e, oldUserSettingsPath);
                    readFailed = true;
                }
            }
            // Runs even when the list is empty or reading stopped partway.
            FixMigratedJiveAccounts(returnList);
            return returnList;
        }

        /// <summary>
        /// An account migrated from the old user settings file could have particularities that we need to fix.
        /// </summary>
        /// <param name="accounts">The settings for all of the jive accounts being read from the old user settings file.</param>
        private static void FixMigratedJiveAccounts(IEnumerable<JiveAccountSettings> accounts)
        {
            // The first account with the lowest priority becomes primary and is set to 0, and
            // later accounts that are not lower are set to 1; for example, priorities 1, 1, 5 end
            // as 0, 1, 1.
            JiveAccountSettings primary = null;
            foreach (JiveAccountSettings jive in accounts)
            {
                if (primary == null)
                {
                    primary = jive;
                }
                else if (jive.Priority < primary.Priority)
                {
                    primary = jive;
                }
                else
                {
                    jive.Priority = 1;
                }
            }
            if (primary != null)
            {
                primary.Priority = 0;
            }
        }

        /// <summary>
        /// Migrates the credentials for an individual jive account.
        /// </summary>
        /// <param name="customProperties">XML settings for a given jive account.</param>
        /// <param name="credentialsDomain">The fully qualified URL for the account server address.</param>
        /// <param name="userName">The username for the account.</param>
        private static CredentialsInfo MigrateJiveAccountCredentials(XElement customProperties, Uri credentialsDomain, string userName)
        {
            // Maps the old LoginType to a credentials object: Basic carries the user name, OAuth
            // needs all three token values and gets Expiration 0, and Sso needs the cookie value.
            if (customProperties != null && customProperties.ElementHasValue("LoginType"))
            {
                string oldLoginType = customProperties.GetElementValueOrNull("LoginType");
                if (oldLoginType == "Basic")
                {
                    return new BasicCredentialsInfo {UserName = userName};
                }
                if (oldLoginType == "OAuth")
                {
                    if (customProperties.ElementHasValue("OAuthClientId") && customProperties.ElementHasValue("OAuthRefreshToken") && customProperties.ElementHasValue("OAuthAccessToken"))
                    {
                        return new OAuthCredentialsInfo
                        {
                            ClientId = customProperties.GetElementValueOrNull("OAuthClientId"),
                            RefreshToken = customProperties.GetElementValueOrNull("OAuthRefreshToken"),
                            AccessToken = customProperties.GetElementValueOrNull("OAuthAccessToken"),
                            Expiration = 0
                        };
                    }
                }
                else if (oldLoginType == "Sso")
                {
                    if (customProperties.ElementHasValue("AccountSsoCookiesNode"))
                    {
                        var sessCredentials = new SessionBasedCredentialsInfo
                        {
                            Domain = credentialsDomain,
                            CookieString = customProperties.GetElementValueOrNull("AccountSsoCookiesNode")
                        };
                        return sessCredentials;
                    }
                }
            }
            // A missing LoginType, an unknown type, or incomplete OAuth or Sso data all fall back
            // to a Basic credentials object without a user name.
            return new BasicCredentialsInfo();
        }

        /// <summary>
        /// Path of the old user settings file that holds the Jive accounts.
        /// </summary>
        private static string GetUserSettingConfigPath()
        {
            return Path.Combine(CommonUtils.AppDataPath, _oldUserSettingsFileName);
        }

        /// <summary>
        /// Remove the /__services url that the social team appended to the account url.
        /// </summary>
        /// <param name="credentialsDomain">The credentials domain read from the old user settings file.</param>
        /// <returns>The account url without the /__services part, or null if no domain was given.</returns>
        private static Uri StripServicesFromUrl(string credentialsDomain)
        {
            Uri credDomain = null;
            if (!credentialsDomain.IsNullOrEmpty())
            {
                credDomain = new Uri(credentialsDomain);
                // The search ignores case, and Remove cuts from the match to the end; for example,
                // the path "/jive/__services/v2" gives index 5 and keeps "/jive", which is then
                // combined with the URL from GetUrlWithoutPath.
                int servicesIndex = credDomain.AbsolutePath.IndexOf("/__services", StringComparison.OrdinalIgnoreCase);
                if (servicesIndex > -1)
                {
                    string hostUrlPath = credDomain.AbsolutePath.Remove(servicesIndex);
                    return new Uri(new Uri(credDomain.GetUrlWithoutPath()), hostUrlPath);
                }
            }
            // Without /__services the parsed Uri is returned unchanged; null or empty input
            // returns null.
            return credDomain;
        }

        #endregion

        #region Social accounts

        /// <summary>
        /// Uses the same readFailed rules as the Jive reader: a missing file gives an empty list
        /// with no failure.
        /// </summary>
        private static List<AccountSettings> MigrateSocialAccounts(out bool readFailed)
        {
            readFailed = false;
            var returnList = new List<AccountSettings>();
            string oldSocialSettingsPath = GetSocialSettingConfigPath();
            if (File.Exists(oldSocialSettingsPath))
            {
                try
                {
                    XDocument xDoc;
                    using (StreamReader sr = File.OpenText(oldSocialSettingsPath))
                    {
                        xDoc = XDocument.Load(sr);
                    }
                    if (xDoc != null)
                    {
                        // Only the root's child elements are checked, in a fixed order: Facebook,
                        // then LinkedIn, then Twitter.
                        XElement settingsElement = xDoc.Root;
                        if (settingsElement != null)
                        {
                            GetFacebookAccount(settingsElement, returnList);
                            GetOAuth1Account(settingsElement, returnList, "SocialProviderLinkedInData", AccountType.LinkedIn);
                            GetOAuth1Account(settingsElement, returnList, "SocialProviderTwitterData", AccountType.Twitter);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A read error keeps the social accounts collected before the failure; the old
                    // file is kept.
                    _log.ErrorFormatEx("Error reading old (outlook 1.3) social settings file from path: {0}", e, oldSocialSettingsPath);
                    readFailed = true;
                }
            }
            return returnList;
        }

        private static void GetFacebookAccount(XElement settings, List<AccountSettings> accounts)
        {
            string data = settings.GetElementValueOrNull("SocialProviderFacebookData");
            if (!data.IsNullOrEmpty())
            {
                // The stored value is caret separated as token then expiration; for example,
                // "abc^123" gives Token "abc" and TokenExpiration "123", while "abc" alone gives
                // expiration "0".
                string[] parts = data.Split('^');
                if (parts.Length > 0)
                {
                    var fbAccount = new AccountSettings(AccountType.Facebook)
                    {
                        Credentials = new OAuth20CredentialsInfo
                        {
                            Token = parts[0],
                            TokenExpiration = parts.Length > 1 ? parts[1] : "0"
                        }
                    };
                    accounts.Add(fbAccount);
                }
            }
        }

        /// <summary>
        /// Shared by LinkedIn and Twitter; oldElementName selects the child element and accountType
        /// tags the new account.
        /// </summary>
        private static void GetOAuth1Account(XElement settings, List<AccountSettings> accounts, string oldElementName, AccountType accountType)
        {
            string info = settings.GetElementValueOrNull(oldElementName);
            if (!info.IsNullOrEmpty())
            {
                string[] parts = info.Split('^');
                // A value needs at least a token and a secret; a single part is skipped, and parts
                // after the second are ignored.
                if (parts.Length > 1)
                {
                    var newAccount = new AccountSettings(accountType)
                    {
                        Credentials = new OAuth10ACredentialsInfo
                        {
                            Token = parts[0],
                            TokenSecret = parts[1]
                        }
                    };
                    accounts.Add(newAccount);
                }
            }
        }

        /// <summary>
        /// Path of the old social settings file, deleted by MigrateAccounts only when it was read
        /// without error.
        /// </summary>
        private static string GetSocialSettingConfigPath()
        {
            return Path.Combine(CommonUtils.AppDataPath, _oldSocialSettingsFileName);
        }

        #endregion
    }
}
