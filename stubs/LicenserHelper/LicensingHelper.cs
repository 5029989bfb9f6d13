// Stands in for the third-party licence helper library (LicenserHelper.LicensingHelper) that
// 010 Licensing/LicensingManager calls. The real helper asks its licence server for a key and
// reads/writes encrypted key files; this stand-in has no server and no key format: it never
// issues, writes or reads a licence key, so every licence check that reaches it is refused.
using System;

namespace LicenserHelper
{
    public static class LicensingHelper
    {
        /// <summary>Asks for a licence key for the account and feature: always refused (null).</summary>
        public static object CheckSetLicenseKey(string account, string featureInfo)
        {
            if (account == null) throw new ArgumentNullException("account");
            return null;
        }

        /// <summary>No key can be written: the stand-in has no key format.</summary>
        public static string EncryptLicenseKey(object licenseKey)
        {
            throw new NotSupportedException("The licence helper stand-in issues no licence keys.");
        }

        /// <summary>No stored key can be read: the stand-in has no key format, so nothing decrypts (null).</summary>
        public static object DecryptLicenseKey(string encryptedKey)
        {
            if (encryptedKey == null) throw new ArgumentNullException("encryptedKey");
            return null;
        }
    }
}
