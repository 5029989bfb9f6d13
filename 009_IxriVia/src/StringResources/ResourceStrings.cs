namespace StringResources
{
    /// <summary>
    /// The add-in's hidden string table, read by number. Placeholder that does not decode: each
    /// number gives "hidden" followed by the number, the same under every name the code calls.
    /// </summary>
    internal static class ResourceStrings
    {
        public static string GetString(int id)
        {
            return "hidden" + id;
        }

        public static string Get(int id)
        {
            return GetString(id);
        }

        public static string ucqPVPIPs(int id)
        {
            return GetString(id);
        }
    }
}

namespace PPQtOWZU2GEGiEwE7aa
{
    /// <summary>The task panes' hidden string table: the same non-decoding placeholder.</summary>
    internal static class Mp3jHkZa4g0Q5WvjmKW
    {
        public static string BnBZC9tBa(int id)
        {
            return StringResources.ResourceStrings.GetString(id);
        }
    }
}
