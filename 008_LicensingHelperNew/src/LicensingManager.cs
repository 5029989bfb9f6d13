/*
 * Works out the license state of an account from three sources: an in-memory cache that lasts an
 * hour, an encrypted XML license file per account on disk, and the remote licensing web service.
 * CheckIfLicenseAvailable returns a cached state while it is fresh and otherwise calls
 * CheckLicenseState. CheckLicenseState reads the local file and asks the service when the file is
 * missing, unreadable or expired, or when a non-trial file's last check is older than
 * LicenseCheckInterval. When no file remains and the license is current, it calls ActivateLicense
 * to create and store a new key. WriteLicenseFile writes the file and ReadLicenseFile reads it
 * through ReadFile, both through SolvaTraEncryption, at the path given by GetLicenseFilePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

using SolvaTra.Common.Config;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;
using LicensingHelperNew.LicenserService;
using LicensingCommon;

namespace LicensingHelperNew
{
    /// <summary>
    /// Credentials passed to every licensing service call; both values are fixed at construction
    /// because the setters are private.
    /// </summary>
    public class LicensingUser
    {
        public LicensingUser(string user, string password)
        {
            User = user;
            Password = password;
        }

        public string User
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get;
            [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        public string Password
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get;
            [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }
    }

    public static class LicensingManager
    {
        /// <summary>
        /// The numbers are set explicitly, so anything that stores or compares these states as
        /// integers depends on them staying as they are.
        /// </summary>
        public enum LicenseState
        {
            NoLicense = 0,
            ActiveTrial = 1,
            ExpiredTrial = 2,
            ActiveLicense = 3,
            ExpiredLicense = 4
        }

        /// <summary>
        /// One cache entry: the state computed for an account and the local time it was computed,
        /// which CheckIfLicenseAvailable compares against MaxCacheTime.
        /// </summary>
        private class CachedState
        {
            public LicenseState State
            {
                [MethodImpl(MethodImplOptions.NoInlining)] get;
                [MethodImpl(MethodImplOptions.NoInlining)] set;
            }

            public DateTime CheckTime
            {
                [MethodImpl(MethodImplOptions.NoInlining)] get;
                [MethodImpl(MethodImplOptions.NoInlining)] set;
            }
        }

        private const string LicenseDirectory = "licensing";

        /// <summary>
        /// Keys are the account strings exactly as passed in, with the default case-sensitive
        /// comparison, while the file path is built from the lower-cased account.
        /// </summary>
        private static readonly Dictionary<string, CachedState> CachedLicenseState;
        private static readonly TimeSpan MaxCacheTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseState CheckIfLicenseAvailable(string account, LicensingUser user, int providerId)
        {
            ArgChecker.AssertArgNotNullOrEmpty(account, "account");
            ArgChecker.AssertArgNotNull(user, "user");

            LicenseState state;

            // The lock covers both the lookup and the full check, including any service call, so a
            // second caller for any account waits here rather than running a check in parallel.
            lock (CachedLicenseState)
            {
                if (CachedLicenseState.ContainsKey(account))
                {
                    // Example: an entry computed at 10:00 is returned until just after 11:00,
                    // since MaxCacheTime is one hour; after that it is removed and rebuilt below.
                    if (DateTime.Now.Subtract(CachedLicenseState[account].CheckTime) > MaxCacheTime)
                    {
                        CachedLicenseState.Remove(account);
                    }
                    else
                    {
                        return CachedLicenseState[account].State;
                    }
                }

                state = CheckLicenseState(account, user, providerId);
                // Add cannot hit a duplicate key here, because any existing entry was either
                // returned or removed above.
                CachedLicenseState.Add(account, new CachedState {CheckTime = DateTime.Now, State = state});
            }

            return state;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LicenseState CheckLicenseState(string account, LicensingUser user, int providerId)
        {
            string licenseFile = GetLicenseFilePath(account);
            DateTime lastCheck = DateTime.MinValue;
            bool licenseFileExist = false;
            bool isTrialLicense = false;

            DateTime licenseExpireDate;

            // we dont need to check server for trial licenses. If trial change to valid, the provider must be restarted anyway.
            bool forceCheck = false;

            if (File.Exists(licenseFile))
            {
                if (ReadLicenseFile(licenseFile, account, out isTrialLicense, out licenseExpireDate, out lastCheck))
                {
                    licenseFileExist = true;

                    forceCheck = licenseExpireDate < DateTime.Now;
                    if (forceCheck)
                    {
                        LoggerManager.Logger.Warn("License is expired, removing license file {0}", licenseFile);
                        File.Delete(licenseFile);
                    }
                }
                else
                {
                    LoggerManager.Logger.Warn("Could not read license file, removing license file {0}", licenseFile);
                    File.Delete(licenseFile); // If we cannot read the license we will delete it and retry online
                }
            }
            // Because && binds tighter than ||, the interval test applies only to non-trial files.
            // With the default seven days, a trial file last checked 30 days ago is still trusted,
            // while a full license file that old is checked online again.
            if (!licenseFileExist || forceCheck || DateTime.Now.Subtract(lastCheck) > LicenseCheckInterval && !isTrialLicense)
            {
                // cant't read file -> get it from server, check file time but its not a trial
                LicensingCommon.LicensingCredentials credentials;

                LicenserService.SolvaTraLicense licenseKey;

                using (var service = CreateClient())
                {
                    LoggerManager.Logger.Info("Retrieving license for account...");

                    credentials = new LicensingCommon.LicensingCredentials(user.User, user.Password);
                    
                    LicensingHelperNew.LicenserService.LicensingCredentials convertedCredentials = new LicensingHelperNew.LicenserService.LicensingCredentials()
                    {
                        TimeStamp = credentials.TimeStamp,
                        Token = credentials.Token,
                        UserName = credentials.UserName
                    };

                    // The call sits inside using so the client is disposed; exceptions from the
                    // service are not caught here and reach the caller of CheckIfLicenseAvailable.
                    licenseKey = service.GetLicenseByActivationIdentity(account, convertedCredentials);
                }

                if (licenseKey != null)
                {
                    // Despite its name, this rewrites the lastcheck attribute of the existing file
                    // with the current time, so a readable file is not checked online again until
                    // another interval has passed.
                    DeleteLicenseFile(licenseFile);
                    // From here on, trial status and expiry come from the server's answer rather
                    // than from the file.
                    isTrialLicense = licenseKey.LicenseType == LicenseType.Trial;
                    forceCheck = licenseKey.LicenseExperationDate < DateTime.Now;
                }
                else
                {
                    return LicenseState.NoLicense;
                }
            }

            // Activation runs only when the license is current and no file is left: on first use,
            // or after an expired or unreadable file was deleted above. Failures are logged and
            // not rethrown, so a state is still returned.
            if (!forceCheck && !File.Exists(licenseFile))
            {
                try
                {
                    ActivateLicense(account, user, isTrialLicense, providerId);
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Error("Could not write license: {0}", ex);
                }
            }

            // Example: a trial whose server expiry date is in the past gives ExpiredTrial; a full
            // license with a future date gives ActiveLicense.
            if (isTrialLicense)
            {
                return forceCheck ? LicenseState.ExpiredTrial : LicenseState.ActiveTrial;
            }
            return forceCheck ? LicenseState.ExpiredLicense : LicenseState.ActiveLicense;
        }

        public static TimeSpan LicenseCheckInterval
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The setting is read again on every access. A value such as "3.00:00:00" parses
                // to three days; an empty or unparsable value falls back to seven days.
                string setting = ConfigManager.GetSetting(ConfigManager.SettingName.LicenseCheckInterval);
                if (!string.IsNullOrEmpty(setting))
                {
                    TimeSpan time;
                    if (TimeSpan.TryParse(setting, out time))
                    {
                        return time;
                    }

                    LoggerManager.Logger.Warn("Could not parse the configured license check interval in config file: {0}", setting);
                }
                return TimeSpan.FromDays(7);
            }
        }

        /// <summary>
        /// Asks the service to create a key for the account, writes it to the account's license
        /// file and returns its expiry date. Returns null and writes nothing if the service returns
        /// no key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime? ActivateLicense(string account, LicensingUser user, bool trial, int providerId)
        {
            var credentials = new LicensingCommon.LicensingCredentials(user.User, user.Password);

            LicenserService.LicenseKey license;
            using (var service = CreateClient())
            {
                license = service.CreateLicenseKey(account, trial, providerId, new LicensingHelperNew.LicenserService.LicensingCredentials()
                {
                    TimeStamp = credentials.TimeStamp,
                    Token = credentials.Token,
                    UserName = credentials.UserName
                });
            }

            // The cached state is dropped so that the next CheckIfLicenseAvailable call recomputes
            // it from the new file.
            if(license != null)
            {
                // Delete previous cached information
                if (CachedLicenseState.ContainsKey(account))
                {
                    CachedLicenseState.Remove(account);
                }

                WriteLicenseFile(license, GetLicenseFilePath(account));
                return license.LicenseExpirationDate;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LicenseService CreateClient()
        {
            // Each call builds a new client with the configured proxy; callers wrap it in using to
            // dispose it.
            var service = new LicenseService { Proxy = ConfigManager.GetProxy() };
            return service;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DeleteLicenseFile(string file)
        {
            // If the file cannot be read or has no lastcheck attribute, nothing is written.
            XElement rootNode = ReadFile(file);
            if (rootNode != null)
            {
                XAttribute lastCheck = rootNode.Attribute("lastcheck");
                if (lastCheck != null)
                {
                    lastCheck.Value = DateTime.Now.ToString();
                    try
                    {
                        // The whole element is encrypted again so the file keeps the same layout
                        // that ReadFile expects.
                        File.WriteAllBytes(file, SolvaTraEncryption.Encrypt(rootNode.ToString()));
                    }
                    catch (Exception ex)
                    {
                        LoggerManager.Logger.Error("Error writing license to file: {0}", ex);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteLicenseFile(LicenserService.LicenseKey license, string file)
        {
            // Builds the layout that ReadLicenseFile reads back: a License root with Account,
            // LicenseExpireDate, LicenseType as an integer, and lastcheck attributes, with the
            // whole document encrypted.
            var d = new XDocument();
            var root = new XElement("License");
            root.Add(new XAttribute("Account", license.ActivationIdentity));
            root.Add(new XAttribute("LicenseExpireDate", license.LicenseExpirationDate));
            root.Add(new XAttribute("LicenseType", (int)license.LicenseType));
            root.Add(new XAttribute("lastcheck", DateTime.Now));
            d.Add(root);

            File.WriteAllBytes(file, SolvaTraEncryption.Encrypt(d.ToString()));
        }

        /// <summary>
        /// Returns true only when the file decrypts, parses and names the given account. Any parse
        /// error is logged and gives false, which CheckLicenseState treats as an unreadable file
        /// and deletes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ReadLicenseFile(string file, string account, out bool isTrial, out DateTime licenseExpireDate, out DateTime lastCheck)
        {
            // The outputs are set first so they have defined values on every false return.
            isTrial = false;
            lastCheck = DateTime.MinValue;
            licenseExpireDate = DateTime.MinValue;

            try
            {
                XElement rootNode = ReadFile(file);
                if (rootNode == null)
                {
                    return false;
                }

                string lic = XmlUtilities.GetAttributeVal(rootNode, "Account");
                lastCheck = DateTime.Parse(XmlUtilities.GetAttributeVal(rootNode, "lastcheck"));
                licenseExpireDate = DateTime.Parse(XmlUtilities.GetAttributeVal(rootNode, "LicenseExpireDate"));
                LicenseType type = (LicenseType)XmlUtilities.GetAttributeIntVal(rootNode, "LicenseType");
                isTrial = type == LicenseType.Trial;
                // The path hashes the lower-cased account, so the comparison ignores case too.
                return string.Equals(account, lic, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Error checking time in license file: {0}", ex);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static XElement ReadFile(string file)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(file);
                string licText = SolvaTraEncryption.DecryptToString(bytes);

                var doc = XDocument.Parse(licText);
                return doc.Element("License");
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Error reading the license file: {0}", ex);
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetLicenseFilePath(string account)
        {
            string path = Path.Combine(CommonUtilities.AppDataPath, LicenseDirectory);
            // CreateDirectory does nothing when the folder already exists, so it can run on every
            // call.
            Directory.CreateDirectory(path);
            // Example: an account gives a file named after the MD5 hash of its lower-cased form
            // plus ".dat", inside the "licensing" folder under AppDataPath.
            string fileName = CommonUtilities.MD5Hash(account.ToLower()) + ".dat";
            return Path.Combine(path, fileName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static LicensingManager()
        {
            CachedLicenseState = new Dictionary<string, CachedState>();
            // The string parses to one hour, the lifetime of each cache entry.
            MaxCacheTime = TimeSpan.Parse("01:00:00");
        }
    }
}
