using System.Collections;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Extension methods shared by the whole product.
    /// </summary>
    public static class ExtensionMethods
    {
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
    }
}
