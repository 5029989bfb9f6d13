/*
 * Glyph characters in the Unicode private-use area that select icons from an icon font. The task
 * object types set their Icon from these and draw it in their own IconColor.
 */
namespace SolvaTra.Common.Objects.Producteev
{
    public static class ProducteevFontCharacters
    {
        /// <summary>
        /// These are static readonly rather than const, so they are read at run time and not copied
        /// into calling code.
        /// </summary>
        public static readonly char Deadline = '\uF073';
        public static readonly char Label = '\uF02B';
        public static readonly char Labels = '\uF02C';
        public static readonly char Star = '\uF005';
        public static readonly char Network = '\uF0E8';
        public static readonly char Project = '\uF02D';
        public static readonly char Checked = '\uF046';
        public static readonly char Unchecked = '\uF096';
        public static readonly char Bell = '\uF0A2';
        public static readonly char Clock = '\uF017';
        public static readonly char Contact = '\uF007';
        public static readonly char Eye = '\uF06E';
        public static readonly char Subtasks = '\uF03B';
        public static readonly char Repeat = '\uF079';
    }
}
