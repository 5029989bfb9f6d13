/*
 * Small helpers shared by the service providers: they take the item name out of an address, turn
 * an exception into text, write bytes to a named temporary file, get the providers' logger, and
 * read or store a user's account through AccountsConfigManager. None of these classes keeps state
 * of its own, so each method depends only on its arguments and the services it calls.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Utilities;

namespace SolvaTra.ServiceProviders
{
    internal static class Utils
    {
        /// <summary>The last segment of an address, without its query.</summary>
        public static string ExtractSimpleName(string url)
        {
            string path = url.Split('?')[0].TrimEnd('/');
            // With no slash, LastIndexOf gives -1, so the whole path is unescaped.
            return Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
        }

        /// <summary>The item an activity entry names: its link's last segment.</summary>
        public static string ReadActivityItemIdFromActivityUri(string url)
        {
            // Null or empty input gives null instead of failing in Split.
            return string.IsNullOrEmpty(url) ? null : ExtractSimpleName(url);
        }
    }

    internal static class Misc
    {
        public static string printException(Exception e)
        {
            return e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace;
        }
    }

    internal static class FileUtilities
    {
        /// <summary>Writes the bytes to a temporary file named after the file (with its extension).</summary>
        public static string SaveToTempFile(byte[] data, string extension, string name)
        {
            string dir = Path.GetDirectoryName(TempFileHandler.GetTempFilePath("", true));
            Directory.CreateDirectory(dir);
            // Every invalid file-name character becomes "_", so "a:b" gives "a_b".
            string fileName = string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
            // The check ignores case, so "Report.DOCX" with ".docx" gets nothing added.
            if (!string.IsNullOrEmpty(extension) && !fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                fileName += extension;
            string path = Path.Combine(dir, fileName);
            File.WriteAllBytes(path, data);
            return path;
        }
    }

    internal static class SolvaTraApplication
    {
        public static Logger GetLoggerInstance()
        {
            return LogManager.GetLogger("SolvaTra.ServiceProviders");
        }
    }

    internal static class SettingsManager
    {
        /// <summary>The stored account of the user for the provider, or null.</summary>
        public static AccountSettings getAccount(string userName, Provider provider)
        {
            // Both the user name and the provider's ToString text must match, and the first match
            // wins.
            return AccountsConfigManager.GetAccounts().FirstOrDefault(a => a.UserName == userName && a.ServiceProvider == provider.ToString());
        }

        public static void saveAccount(AccountSettings settings)
        {
            AccountsConfigManager.UpdateAccount(settings);
        }
    }
}
