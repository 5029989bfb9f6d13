// ReSharper disable once CheckNamespace
namespace SolvaTra.Contacts.ResourceStrings
{
    /// <summary>
    /// The obfuscated string table the contact controls read their own strings from. The table is
    /// not part of the sources, so each lookup returns "hidden" and the number, never the text.
    /// </summary>
    public static class d
    {
        public static string nWiFWyZDv(int id)
        {
            return "hidden" + id;
        }
    }
}
