/*
 * Declares the contract for one storage account: its identity, the helpers it hands to the UI, and
 * the file, folder, workspace, search, comment and contact operations the add-in calls on it.
 * Files travel as SolvaTraFileMetadata: GetFileMetadata, GetFilesList and Search give it out, and
 * GetFile, UpdateFile, RenameFile, MoveFile and DeleteFile take it back.
 */
using System.Collections.Generic;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Objects;
using SolvaTra.Contacts.Interfaces;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// One storage account (Google Docs, Google Sites, VelnoDor...) with the file, folder and
    /// workspace operations the add-in runs against it.
    /// </summary>
    public interface ISolvaTraServiceProvider : ISolvaTraObject
    {
        string UniqueId { get; }
        string ProviderName { get; }
        string DisplayName { get; }
        string AccountName { get; }

        SolvaTraProviderCapabilities Capabilities { get; }
        OfficeApplicationType CurrentApplication { get; }
        ISolvaTraIconsManager IconsManager { get; }
        /// <summary>
        /// PlainOfflineObjectsFactory.Instance is one implementation, for providers whose folders,
        /// files and workspaces are built from the provider alone.
        /// </summary>
        IOfflineObjectsFactory OfflineObjectsFactory { get; }
        /// <summary>
        /// The source of the popup notifier, the tree nodes provider, the extra list columns, and
        /// the open, co-authoring and save-dialog checks and panels.
        /// </summary>
        IProviderUIManager UIManager { get; }

        void Initialize(string initializationData);
        string GetInitializationData();
        bool IsOnline();
        bool IsDefinedBySettings(AccountSettings settings);

        SolvaTraFileMetadata GetFileMetadata(string fileId);
        SolvaTraFolder GetFolderMetadata(string folderId);
        SolvaTraFile GetFile(SolvaTraFileMetadata fileMetadata);

        /// <summary>
        /// Returns the newer metadata, or null when the server copy still has the given token.
        /// </summary>
        SolvaTraFileMetadata GetFileUpdate(SolvaTraFileMetadata fileMetadata, string updateToken);
        /// <summary>
        /// Takes the existing file's metadata and the path of the local copy to send; the overwrite
        /// flag is passed on as given.
        /// </summary>
        SolvaTraFileMetadata UpdateFile(SolvaTraFileMetadata fileMetadata, string localFilePath, bool overwrite);
        SolvaTraFileMetadata UploadFile(string fileName, string documentName, SolvaTraFolder folder, bool convert);

        /// <summary>
        /// Applies the file's collaborators changed since they were read (GetCollaboratorsChangeList)
        /// and returns the file's metadata.
        /// </summary>
        SolvaTraFileMetadata UpdateFileMetadata(SolvaTraFileMetadata fileMetadata, SolvaTraMailSettings notificationOptions);
        void DeleteFile(SolvaTraFileMetadata fileMetadata, bool overwrite);
        bool RenameFile(SolvaTraFileMetadata fileMetadata, string newName);
        void MoveFile(SolvaTraFileMetadata fileMetadata, SolvaTraFolder sourceFolder, SolvaTraFolder targetFolder);

        List<SolvaTraFileMetadata> GetFilesList(SolvaTraFolder folder);
        List<SolvaTraFolder> GetFoldersList();
        /// <summary>
        /// The overloads with a workspace argument (listing, folder creation, search) act within
        /// that workspace; the others act on the whole account, or under the given parent folder.
        /// </summary>
        List<SolvaTraFolder> GetFoldersList(SolvaTraWorkspace workspace);
        List<SolvaTraWorkspace> GetWorkspaceList();
        SolvaTraFolder CreateFolder(string folderName, SolvaTraFolder parentFolder);
        SolvaTraFolder CreateFolder(string folderName, SolvaTraWorkspace workspace);
        SolvaTraWorkspace CreateWorkspace(string workspaceName);
        void DeleteFolder(SolvaTraFolder folder);
        void MoveFolder(SolvaTraFolder sourceFolder, SolvaTraFolder parentDestinationFolder);

        List<SolvaTraFileMetadata> Search(string query);
        List<SolvaTraFileMetadata> Search(string query, SolvaTraWorkspace workspace);

        SolvaTraComment[] GetComments(SolvaTraFileMetadata fileMetadata);
        List<SolvaTraCollaborator> GetFileCollaborators(SolvaTraFileMetadata fileMetadata);
        ISolvaTraContactProvider GetContactProvider();
        ISolvaTraDiscussionProvider GetDiscussionProvider();
    }
}
