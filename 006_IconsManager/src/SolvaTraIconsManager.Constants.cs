namespace IconsManager
{
    public abstract partial class SolvaTraIconsManager
    {
        /// <summary>
        /// Prefix of the embedded icon resources: the files of the Resources folder are embedded
        /// under this prefix followed by the file name.
        /// </summary>
        protected const string ICON_RESOURCE_PATH = "IconsManager.Resources.";

        private const string LOADING_IMAGE = "loading.gif";
        private const string SOLVATRA_FOLDER_IMAGE = "solvatra_folder.png";
        private const string SOLVATRA_FOLDER_IMAGE_SYNC = "solvatra_folder_sync.png";
        private const string LOGO = "logo.png";
        private const string LOGO_20 = "logo_20.png";
        private const string LOGO_32 = "logo_32.png";
    }
}
