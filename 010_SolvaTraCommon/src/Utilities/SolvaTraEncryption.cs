using System;
using System.Security.Cryptography;
using System.Text;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Protects secrets kept in the user's files (proxy password, tokens, licence file) with the
    /// user's data protection key (DPAPI, current user scope).
    /// </summary>
    public static class SolvaTraEncryption
    {
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("SolvaTra.Common.Utilities.SolvaTraEncryption");

        public static byte[] Encrypt(string text)
        {
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(text ?? string.Empty), Entropy, DataProtectionScope.CurrentUser);
        }

        public static string DecryptToString(byte[] data)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, Entropy, DataProtectionScope.CurrentUser));
        }

        public static string EncryptToBase64String(string text)
        {
            return Convert.ToBase64String(Encrypt(text));
        }

        /// <summary>
        /// Decrypts text made by EncryptToBase64String. A value that cannot be decrypted throws,
        /// or gives null when throwOnError is false.
        /// </summary>
        public static string DecryptFromBase64String(string base64, bool throwOnError = true)
        {
            try
            {
                return DecryptToString(Convert.FromBase64String(base64));
            }
            catch (Exception)
            {
                if (throwOnError)
                {
                    throw;
                }

                return null;
            }
        }
    }
}
