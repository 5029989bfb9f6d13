/*
 * Each value repeats its constant's name, and that text is the key of a GlobalResources entry.
 * Changing a value changes which entry the controls read, even though the code that uses the
 * constant stays the same.
 */
namespace SolvaTra.Resources
{
    /// <summary>
    /// Names of GlobalResources entries that the common controls read through GalriTo.
    /// </summary>
    public static class ResourcesConstants
    {
        public const string Edit_modify_metadata_ApplyButtonLabel = "Edit_modify_metadata_ApplyButtonLabel";
        public const string Edit_modify_metadata_CancelButtonLabel = "Edit_modify_metadata_CancelButtonLabel";
        public const string Yes = "Yes";
        public const string No = "No";
        public const string SolvaTraVersionTabPage_FileVersionControl_linkLabel_TextFomatSuffixed = "SolvaTraVersionTabPage_FileVersionControl_linkLabel_TextFomatSuffixed";
        public const string SolvaTraVersionTabPage_FileVersionControl_linkLabel_Timer_exception = "SolvaTraVersionTabPage_FileVersionControl_linkLabel_Timer_exception";
    }
}
