/*
 * English constants for the file list's item menu and its messages; AREYOUSURE and OPENING are
 * format strings with one {0} placeholder.
 */
namespace SolvaTra.FileBrowser.Resources
{
    /// <summary>Captions of the file list's item menu and its messages.</summary>
    public static class ListViewCaptions
    {
        public const string DELETELOCALCOPY = "Delete local copy";
        public const string ALREADYDELETED = "The local copy has already been deleted.";
        public const string FAILED = "Failed";
        public const string AREYOUSURE = "Are you sure you want to delete the local copy of '{0}'?";
        public const string VERIFY = "Verify";
        public const string OPENING = "Opening {0}...";
    }
}
