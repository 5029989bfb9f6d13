using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Xml.Linq;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Extension methods shared by the whole product.
    /// </summary>
    public static class ExtensionMethods
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The text format for dates kept in settings (round-trip, invariant culture);
        /// CommonUtilities.DateTimeTryParse reads it back.
        /// </summary>
        internal const string SolvaTraDateTimeFormat = "o";

        /// <summary>
        /// True for null, an empty string and an empty collection.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this T value)
        {
            if (value == null)
            {
                return true;
            }

            if (value is string text)
            {
                return text.Length == 0;
            }

            if (value is IEnumerable items)
            {
                return !items.GetEnumerator().MoveNext();
            }

            return false;
        }

        /// <summary>
        /// The sequence itself, or an empty one for null.
        /// </summary>
        public static IEnumerable<T> AsSafe<T>(this IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// The items' texts joined with ", ".
        /// </summary>
        public static string JoinArray<T>(this IEnumerable<T> items)
        {
            return string.Join(", ", items.AsSafe());
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }

        public static string TrimIfNotNull(this string value)
        {
            return value == null ? null : value.Trim();
        }

        /// <summary>
        /// The value under key, or the type's default when the key is missing.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>
        /// Disposes the object when there is one; a failure is swallowed, and logged when
        /// logException is set.
        /// </summary>
        public static void SafeDispose(this IDisposable disposable, bool logException = false)
        {
            if (disposable == null)
            {
                return;
            }

            try
            {
                disposable.Dispose();
            }
            catch (Exception ex)
            {
                if (logException)
                {
                    _log.Warn("Failed to dispose " + disposable.GetType().Name, ex);
                }
            }
        }

        /// <summary>
        /// scheme://host[:port]/path, without the query and fragment.
        /// </summary>
        public static string GetUrlWithoutQuery(this Uri uri)
        {
            return uri.GetLeftPart(UriPartial.Path);
        }

        /// <summary>
        /// scheme://host[:port], without path, query and fragment.
        /// </summary>
        public static string GetUrlWithoutPath(this Uri uri)
        {
            return uri.GetLeftPart(UriPartial.Authority);
        }

        public static string ToSolvaTraString(this DateTime dateTime)
        {
            return dateTime.ToString(SolvaTraDateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static string CreateString(this SecureString secureString)
        {
            return SecureStringHelper.CreateString(secureString);
        }

        /// <summary>
        /// The child element's value. A missing element gives null, or throws when it is not
        /// optional.
        /// </summary>
        public static string GetElementVal(this XElement element, string name, bool optional = true)
        {
            XElement child = element.Element(name);
            if (child == null && !optional)
            {
                throw new FormatException($"Element '{name}' is missing in '{element.Name}'");
            }

            return child == null ? null : child.Value;
        }

        public static string GetElementValueOrNull(this XElement element, string name)
        {
            return element.GetElementVal(name);
        }

        public static bool ElementHasValue(this XElement element, string name)
        {
            return !string.IsNullOrEmpty(element.GetElementVal(name));
        }

        public static T GetElementEnumVal<T>(this XElement element, string name) where T : struct
        {
            return (T)Enum.Parse(typeof(T), element.GetElementVal(name, false), true);
        }

        public static long GetElementLongVal(this XElement element, string name, long defaultValue = 0)
        {
            long value;
            return long.TryParse(element.GetElementVal(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static int GetElementIntVal(this XElement element, string name, int defaultValue)
        {
            int value;
            return int.TryParse(element.GetElementVal(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static bool GetElementBoolVal(this XElement element, string name, bool defaultValue)
        {
            bool value;
            return bool.TryParse(element.GetElementVal(name), out value) ? value : defaultValue;
        }

        public static XElement GetElementOrNull(this XElement element, string name)
        {
            return element == null ? null : element.Element(name);
        }

        public static IEnumerable<XElement> GetElementsOrEmpty(this XElement element, string name)
        {
            return element == null ? Enumerable.Empty<XElement>() : element.Elements(name);
        }

        public static string GetAttributeVal(this XElement element, string name)
        {
            return XmlUtilities.GetAttributeVal(element, name);
        }
    }
}
