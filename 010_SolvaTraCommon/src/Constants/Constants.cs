/*
 * Fixed English texts of the Google Sites folder tree: messages for empty or failed site lists and
 * for folder creation, the Add Site and Add folder dialog texts, and the product name handed to
 * licensing.
 */
namespace SolvaTra.Common.Constants
{
    /// <summary>Messages of the Google Sites folder tree.</summary>
    public static class Strings
    {
        /// <summary>
        /// SitesEmptyServerPutSite and SitesEmptySolarCallNoDocs carry the same text as separate
        /// constants, so changing one leaves the other as it is.
        /// </summary>
        public const string SitesEmptyServerPutSite = "No Google Sites were found for this account.";
        public const string SitesEmptyServerApproveDriveAccess = "Create a site with \"Add Site...\" on the account's node, or make sure the account may reach its sites.";
        public const string SitesEmptySolarCallNoDocs = "No Google Sites were found for this account.";
        public const string SitesEmptySolarCallQuestion = "Add a site on Google Sites, then refresh the list.";
        public const string EMPTY_SITES_LIST = "Could not get the list of sites";
        /// <summary>
        /// Each {0} format takes one argument, and UnableToCreateFolder takes two, placed straight
        /// after the colon with no separator of their own.
        /// </summary>
        public const string UNABLE_TO_PROCESS_SITES_LIST = "Unable to process the list of sites: {0}";
        public const string CannotDownloadFolder = "Cannot get the folders of the site: {0}";
        public const string CannotCreateFolderTheFolderExists = "Cannot create the folder: a folder with this name already exists.";
        public const string UnableToCreateFolder = "Unable to create the folder:{0}{1}";
    }

    /// <summary>Dialog texts of the Google Sites tree.</summary>
    public static class SolvatraText
    {
        public const string GoogleSitesAddSitePopupTitle = "Add Site";
        public const string GooglesitesAddSitePopupText = "Please enter the new site name:";
        public const string GoogleSitesCreatingSiteProgressText = "Creating the site...";
        public const string GooglesitesAddSiteError = "Could not add the site: {0}";
        public const string GoogleSitesAddFolderPopupTitle = "Add folder";
        public const string GoogleSitesAddFolderPopupText = "Please enter the new folder name:";
    }

    public static class Const
    {
        /// <summary>Caption of the site node's menu item, also the key that enables it.</summary>
        public const string GoogleSitesAddFolder = "Add folder";
        /// <summary>
        /// With "Reports" as the argument this reads "Creating 'Reports'...".
        /// </summary>
        public const string CreateItemWHCaptionFormat = "Creating '{0}'...";
        public const string UnableToCreateFolderException = "Unable to create the folder";
        /// <summary>
        /// A const taken from another const, so Products.GoogleSites must itself be a compile-time
        /// constant, and its value is built into every place that uses this one.
        /// </summary>
        public const string LicenserGoogleSitesProdName = SolvaTra.Common.Licensing.Products.GoogleSites;
    }
}
