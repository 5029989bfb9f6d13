/*
 * Holds one provider's feature flags and the file types it accepts.
 */
namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// What a provider supports; the browser and the ribbon enable their commands from it.
    /// </summary>
    public class SolvaTraProviderCapabilities
    {
        public SolvaTraProviderCapabilities()
        {
            // Every flag starts false and the type list starts empty rather than null. A provider
            // that sets nothing therefore supports nothing, and readers can iterate the list
            // without a null check.
            SupportedFileTypes = new OfficeFileType[0];
        }

        public bool CanMove { get; set; }
        public bool CanEdit { get; set; }
        public bool CanView { get; set; }
        public bool CanRenameFiles { get; set; }
        public bool CanMoveFolders { get; set; }
        public bool CanDeleteFolders { get; set; }
        public bool CanCreateWorkSpaces { get; set; }
        public bool CanGetCollaborators { get; set; }
        public bool CanSearchAllFiles { get; set; }
        public bool CanSearchByWorkspace { get; set; }
        public bool CanStoreAnyFileType { get; set; }
        public bool UploadWithLicenseOnly { get; set; }
        public OfficeFileType[] SupportedFileTypes { get; set; }
    }
}
