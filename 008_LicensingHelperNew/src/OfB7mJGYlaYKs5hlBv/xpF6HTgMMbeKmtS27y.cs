namespace LicensingHelperNew.OfB7mJGYlaYKs5hlBv
{
    /// <summary>
    /// The obfuscated build's hidden-string table. Placeholder: it does not decode; every call
    /// returns "hidden" followed by the number.
    /// </summary>
    internal static class xpF6HTgMMbeKmtS27y
    {
        internal static string yxbYlP34G(int index)
        {
            return "hidden" + index;
        }
    }
}
