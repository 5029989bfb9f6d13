/*
 * Provides string extension methods: a shorthand for string.Format, and HtmlDecode. HtmlDecode
 * turns named HTML entities back into characters by running a fixed replacement table over the
 * text. The table pairs each character with its entity name. It covers the double quote, the angle
 * brackets, the ampersand and the named Latin-1 characters from U+00A0 to U+00FF. Numeric entities
 * such as &#60; and any name not in the table are left unchanged.
 */
using System;

namespace SolvaTra.Common.Utilities
{
    public static class StringUtilities
    {
        /// <summary>
        /// Calls string.Format unchanged, so a placeholder index beyond the arguments throws
        /// FormatException and a null format throws ArgumentNullException. For example,
        /// "{0}-{1}".Format(1, 2) gives "1-2".
        /// </summary>
        public static string Format(this string format, params object[] parameters)
        {
            return string.Format(format, parameters);
        }

        /// <summary>
        /// HtmlDecode
        /// </summary>
        public static string HtmlDecode(this string encodedString)
        {
            // Entries are applied in table order, and each Replace scans the whole string, so text
            // produced by an earlier entry is seen by later ones; &amp; comes last so that what it
            // produces ("&amp;lt;" gives "&lt;") is not decoded again. A null input throws from
            // Replace.
            ESCAPES.ForEach(escpae =>
            {
                // escpae[1] is the entity and escpae[0] is the character, so "a &lt; b" becomes "a
                // < b". Replace matches ordinally and case-sensitively, so "&LT;" stays as it is,
                // while "&Agrave;" and "&agrave;" decode through separate rows.
                encodedString = encodedString.Replace(escpae[1], escpae[0]);
            });

            // The cost is one full pass over the string per table row, whether or not the text
            // contains any entity.
            return encodedString;
        }

        #region PRIVATE
        /// <summary>
        /// Each row is {character, entity}. Only the &amp;amp; row's position matters, and it must
        /// remain last, so new rows belong before it. Entities match only with their trailing
        /// semicolon, so "&amp;lt" without one is not decoded.
        /// </summary>
        private static string[][] ESCAPES = new string[][]{
            new string[] { "\"", "&quot;" },
            new string[] { "<", "&lt;" },
            new string[] { ">", "&gt;" },
            new string[] { "\u00A0", "&nbsp;" },
            new string[] { "¡", "&iexcl;" },
            new string[] { "¢", "&cent;" },
            new string[] { "£", "&pound;" },
            new string[] { "¤", "&curren;" },
            new string[] { "¥", "&yen;" },
            new string[] { "¦", "&brvbar;" },
            new string[] { "§", "&sect;" },
            new string[] { "¨", "&uml;" },
            new string[] { "©", "&copy;" },
            new string[] { "ª", "&ordf;" },
            new string[] { "«", "&laquo;" },
            new string[] { "¬", "&not;" },
            new string[] { "\u00AD", "&shy;" },
            new string[] { "®", "&reg;" },
            new string[] { "¯", "&macr;" },
            new string[] { "°", "&deg;" },
            new string[] { "±", "&plusmn;" },
            new string[] { "²", "&sup2;" },
            new string[] { "³", "&sup3;" },
            new string[] { "´", "&acute;" },
            new string[] { "µ", "&micro;" },
            new string[] { "¶", "&para;" },
            new string[] { "·", "&middot;" },
            new string[] { "¸", "&cedil;" },
            new string[] { "¹", "&sup1;" },
            new string[] { "º", "&ordm;" },
            new string[] { "»", "&raquo;" },
            new string[] { "¼", "&frac14;" },
            new string[] { "½", "&frac12;" },
            new string[] { "¾", "&frac34;" },
            new string[] { "¿", "&iquest;" },
            new string[] { "À", "&Agrave;" },
            new string[] { "Á", "&Aacute;" },
            new string[] { "Â", "&Acirc;" },
            new string[] { "Ã", "&Atilde;" },
            new string[] { "Ä", "&Auml;" },
            new string[] { "Å", "&Aring;" },
            new string[] { "Æ", "&AElig;" },
            new string[] { "Ç", "&Ccedil;" },
            new string[] { "È", "&Egrave;" },
            new string[] { "É", "&Eacute;" },
            new string[] { "Ê", "&Ecirc;" },
            new string[] { "Ë", "&Euml;" },
            new string[] { "Ì", "&Igrave;" },
            new string[] { "Í", "&Iacute;" },
            new string[] { "Î", "&Icirc;" },
            new string[] { "Ï", "&Iuml;" },
            new string[] { "Ð", "&ETH;" },
            new string[] { "Ñ", "&Ntilde;" },
            new string[] { "Ò", "&Ograve;" },
            new string[] { "Ó", "&Oacute;" },
            new string[] { "Ô", "&Ocirc;" },
            new string[] { "Õ", "&Otilde;" },
            new string[] { "Ö", "&Ouml;" },
            new string[] { "×", "&times;" },
            new string[] { "Ø", "&Oslash;" },
            new string[] { "Ù", "&Ugrave;" },
            new string[] { "Ú", "&Uacute;" },
            new string[] { "Û", "&Ucirc;" },
            new string[] { "Ü", "&Uuml;" },
            new string[] { "Ý", "&Yacute;" },
            new string[] { "Þ", "&THORN;" },
            new string[] { "ß", "&szlig;" },
            new string[] { "à", "&agrave;" },
            new string[] { "á", "&aacute;" },
            new string[] { "â", "&acirc;" },
            new string[] { "ã", "&atilde;" },
            new string[] { "ä", "&auml;" },
            new string[] { "å", "&aring;" },
            new string[] { "æ", "&aelig;" },
            new string[] { "ç", "&ccedil;" },
            new string[] { "è", "&egrave;" },
            new string[] { "é", "&eacute;" },
            new string[] { "ê", "&ecirc;" },
            new string[] { "ë", "&euml;" },
            new string[] { "ì", "&igrave;" },
            new string[] { "í", "&iacute;" },
            new string[] { "î", "&icirc;" },
            new string[] { "ï", "&iuml;" },
            new string[] { "ð", "&eth;" },
            new string[] { "ñ", "&ntilde;" },
            new string[] { "ò", "&ograve;" },
            new string[] { "ó", "&oacute;" },
            new string[] { "ô", "&ocirc;" },
            new string[] { "õ", "&otilde;" },
            new string[] { "ö", "&ouml;" },
            new string[] { "÷", "&divide;" },
            new string[] { "ø", "&oslash;" },
            new string[] { "ù", "&ugrave;" },
            new string[] { "ú", "&uacute;" },
            new string[] { "û", "&ucirc;" },
            new string[] { "ü", "&uuml;" },
            new string[] { "ý", "&yacute;" },
            new string[] { "þ", "&thorn;" },
            new string[] { "ÿ", "&yuml;" },
            new string[] { "&", "&amp;" } };
        #endregion PRIVATE
    }
}
