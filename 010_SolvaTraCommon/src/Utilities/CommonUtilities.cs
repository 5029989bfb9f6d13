using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SolvaTra.Resources;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Helpers shared by the add-in: Office host facts, UI marshalling, hashing, dates and paths.
    /// </summary>
    public static partial class CommonUtilities
    {
        /// <summary>
        /// Separates the two tokens that Combine packs into one credential password.
        /// </summary>
        private const char TokenSeparator = '|';

        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static string AppDataPath
        {
            get { return CommonUtils.AppDataPath; }
        }

        /// <summary>
        /// The host Office application's version ("16.0") and build, set by the add-in module.
        /// </summary>
        public static string OfficeVersion { get; set; }

        public static string OfficeBuild { get; set; }

        /// <summary>
        /// The host's colour scheme (Add-in Express OfficeColorScheme name), set by the add-in module.
        /// </summary>
        public static string OfficeTheme { get; set; }

        /// <summary>
        /// The DevExpress skin that matches the Office colour scheme in OfficeTheme.
        /// </summary>
        public static string ThemeName
        {
            get
            {
                switch ((OfficeTheme ?? string.Empty).ToLowerInvariant())
                {
                    case "silver":
                        return "Office 2007 Silver";
                    case "black":
                        return "Office 2007 Black";
                    case "blue":
                        return "Office 2007 Blue";
                    case "darkgray":
                    case "darkgrey":
                        return "Office 2016 Dark";
                    default:
                        return "Office 2013";
                }
            }
        }

        /// <summary>
        /// Runs the action on the control's UI thread (blocking) or directly when already there;
        /// a control whose window is already gone has nothing left to update.
        /// </summary>
        public static void InvokeAction(Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                if (control.IsDisposed || !control.IsHandleCreated)
                {
                    return;
                }

                // Waits as Invoke does, but not for a control disposed while the call was queued:
                // its thread no longer runs the call.
                IAsyncResult result = control.BeginInvoke(action);
                while (!result.AsyncWaitHandle.WaitOne(100))
                {
                    if (control.IsDisposed)
                    {
                        return;
                    }
                }

                control.EndInvoke(result);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Lower-case hex MD5 of the text's UTF-8 bytes.
        /// </summary>
        public static string MD5Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Packs two tokens into one string; Split takes them apart again.
        /// </summary>
        public static string Combine(string first, string second)
        {
            return first + TokenSeparator + second;
        }

        public static void Split(string combined, out string first, out string second)
        {
            combined = combined ?? string.Empty;
            int index = combined.IndexOf(TokenSeparator);
            first = index < 0 ? combined : combined.Substring(0, index);
            second = index < 0 ? string.Empty : combined.Substring(index + 1);
        }

        public static bool IsEmail(string text)
        {
            return !string.IsNullOrEmpty(text) && EmailRegex.IsMatch(text.Trim());
        }

        /// <summary>
        /// True when the path is a local file path whose folder exists and which is not read-only.
        /// </summary>
        public static bool IsPathSaveable(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !Path.IsPathRooted(path) || path.Contains("://"))
                {
                    return false;
                }

                string directory = Path.GetDirectoryName(path);
                if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                {
                    return false;
                }

                return !File.Exists(path) || (File.GetAttributes(path) & FileAttributes.ReadOnly) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsNullOrEmpty(IEnumerable items)
        {
            return items == null || !items.GetEnumerator().MoveNext();
        }

        /// <summary>
        /// The value under key, or the type's default when the dictionary or the key is missing.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary != null && dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>
        /// Parses a date written by ToSolvaTraString (or any invariant date text).
        /// </summary>
        public static bool DateTimeTryParse(string text, out DateTime result)
        {
            return DateTime.TryParseExact(text, ExtensionMethods.SolvaTraDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        /// <summary>
        /// "a few seconds", "5 minutes ago", "an hour ago"... for a past time; capitalized picks the
        /// sentence-start texts.
        /// </summary>
        public static string ToFriendlyTimeSpanFromNow(DateTime time, bool capitalized)
        {
            TimeSpan span = DateTime.Now - time;
            string suffix = capitalized ? "C" : "Nc";
            if (span.TotalMinutes < 1)
            {
                return GetString("FewSeconds" + suffix);
            }

            if (span.TotalHours < 1)
            {
                return string.Format(GetString("MinutesAgo"), (int)span.TotalMinutes);
            }

            if (span.TotalHours < 2)
            {
                return GetString("HourAgo" + suffix);
            }

            if (span.TotalDays < 1)
            {
                return string.Format(GetString("HoursAgo"), (int)span.TotalHours);
            }

            return string.Format(GetString("DaysAgo"), (int)span.TotalDays);
        }

        private static string GetString(string name)
        {
            return GalriTo.Instance.GetStringResource("CommonUtilities_ToFriendlyTimeSpanFromNow_" + name);
        }
    }
}
