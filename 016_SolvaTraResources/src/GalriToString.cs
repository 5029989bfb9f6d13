namespace SolvaTra.Resources
{
    /// <summary>Texts of the VelnoDor workspace nodes.</summary>
    public static class GalriToString
    {
        /// <summary>Id of a space's own folder: {0} is the space id ("spaceId;folderId").</summary>
        public const string Velnodor_FOLDER_PROJECTFOLDER_ID = "{0};{0}";
        public const string Velnodor_FOLDER_PROJECTFOLDER_NAME = "Project folder";
        public const string Velnodor_provider_is_not_available_offline_ = "VelnoDor provider is not available offline.";
        public const string Velnodor_error_getting_list_of_folders___n_0_ = "Error getting list of folders:\n{0}";
        public const string Velnodor_error_getting_list_of_workspaces___n_0_ = "Error getting list of workspaces:\n{0}";
        public const string VelnoDor_creating_folder_0_ = "Creating folder {0}...";
    }
}
