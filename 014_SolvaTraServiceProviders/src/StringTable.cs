namespace SolvaTra.ServiceProviders
{
    /// <summary>
    /// The providers' obfuscated string table. Its texts are not available: every entry reads as
    /// "hidden" followed by its number, the same on every call.
    /// </summary>
    internal static class StringTable
    {
        internal static class Messages
        {
            internal static string mk1X6cchw(int id)
            {
                return "hidden" + id;
            }

            internal static string GetString(int id)
            {
                return "hidden" + id;
            }
        }
    }
}
