using System.IO;

namespace SolvaTra.Common
{
    internal static class PrivateConstantsHolder
    {
        /// <summary>Adds the text at the end of the file (the file is made when missing).</summary>
        public static void AppendPreamble(string path, string text)
        {
            File.AppendAllText(path, text);
        }
    }
}
