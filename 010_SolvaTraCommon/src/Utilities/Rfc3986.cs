using System;
using System.Text;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Percent-encoding as RFC 3986 defines it (as OAuth signatures need): only the unreserved
    /// characters A-Z a-z 0-9 - . _ ~ stay as they are; everything else becomes %XX of its UTF-8
    /// bytes.
    /// </summary>
    public class Rfc3986
    {
        protected Rfc3986()
        {
        }

        public static string Encode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var builder = new StringBuilder(value.Length * 2);
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                {
                    builder.Append(c);
                }
                else
                {
                    builder.Append('%').Append(b.ToString("X2"));
                }
            }

            return builder.ToString();
        }

        public static string Decode(string value)
        {
            return string.IsNullOrEmpty(value) ? value : Uri.UnescapeDataString(value);
        }
    }
}
