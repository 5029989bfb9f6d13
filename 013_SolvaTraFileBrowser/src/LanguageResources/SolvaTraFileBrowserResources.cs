namespace SolvaTra.FileBrowser.LanguageResources
{
    /// <summary>The file browser's own texts; the error formats take a new line ({0}) and the message ({1}).</summary>
    public static class SolvaTraFileBrowserResources
    {
        public const string SolvaTraBrowserIsLoading = "The browser is still loading. Please wait until it has finished.";
        public const string NewFolderOption = "New folder";
        public const string TheFollowingErrorHasOccuredWhileLoading = "The following error has occurred while loading the files:{0}{1}";
        public const string TheFollowingErrorHasOccuredWhileSearching = "The following error has occurred while searching:{0}{1}";
    }
}
