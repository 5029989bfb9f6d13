namespace Ft76A5aJ8DchmvkQJF
{
    /// <summary>
    /// The obfuscator's string table of VelnoDorHelper. Its texts are hidden: every id reads as
    /// "hidden" followed by the id.
    /// </summary>
    internal static class dqxdKvLvAFouq0udKC
    {
        internal static string X7FWJywZl(int id)
        {
            return "hidden" + id;
        }
    }
}
