namespace jua0CwIIDDO9gALiS9
{
    /// <summary>
    /// The obfuscator's hidden string table. Placeholder that does not decode: it returns
    /// "hidden" followed by the number asked for.
    /// </summary>
    internal static class iUtxubGWnhkQ6hbSYr
    {
        internal static string XYxHlIRcE(int id)
        {
            return "hidden" + id;
        }
    }
}
