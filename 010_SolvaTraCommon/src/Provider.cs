/*
 * Names content providers; GOOGLE_SITES_DOCUMENTS aliases GoogleSites, so the two compare equal.
 */
namespace SolvaTra.Common
{
    public enum Provider
    {
        Dummy,
        GoogleDocs,
        GoogleSites,
        GOOGLE_SITES_DOCUMENTS = GoogleSites
    }
}
