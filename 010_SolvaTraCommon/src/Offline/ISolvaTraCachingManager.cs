/*
 * Declares the offline cache's contract and holds no logic of its own. Its members fall into
 * groups: reading and writing the folder tree, keyed by provider id and a workspace or folder id;
 * storing files, keyed by their metadata; the edited and permanent flags; the server status and
 * its two change events; and the upload of offline edits together with its settings.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Offline
{
    /// <summary>
    /// The offline cache: cached folder trees and files, their flags, the online/offline state
    /// and the upload of offline edits (SolvaTraCachingManager.Instance).
    /// </summary>
    public interface ISolvaTraCachingManager
    {
        List<SolvaTraWorkspace> GetWorkspacesStructure(string providerId);
        List<SolvaTraFolder> GetFolderStructure(string providerId, string workspaceId);
        List<SolvaTraFileMetadata> GetFilesFromFolderStructure(SolvaTraFolder folder);
        void SetWorkspaceStructure(List<SolvaTraWorkspace> workspaces, string providerId);
        /// <summary>
        /// This overload takes no workspace id; the next overload files the folders under one
        /// workspace.
        /// </summary>
        void SetFolderStructure(List<SolvaTraFolder> folders, string providerId);
        void SetFolderStructure(List<SolvaTraFolder> folders, string providerId, string workspaceId);
        /// <summary>
        /// Files the folders under a parent folder's id rather than under a workspace id.
        /// </summary>
        void SetSubFolderStructure(List<SolvaTraFolder> folders, string providerId, string folderId);

        string GetBaselinePath(SolvaTraFileMetadata metaData);
        SolvaTraFile GetFile(SolvaTraFileMetadata fileMetadata);
        /// <summary>
        /// The conflict row calls GetFile for the local path first, then StoreFile with
        /// saveBaseLine true, then FlagFile with false.
        /// </summary>
        void StoreFile(SolvaTraFileMetadata fileMetadata, string localPath, bool saveBaseLine);
        void RemoveFile(SolvaTraFileMetadata metaData);
        void RemoveProviderFromCache(ISolvaTraServiceProvider provider);
        SolvaTraFileMetadata GetOfflineFileMetadata(string offlineFileId);
        List<SolvaTraFileMetadata> GetFlaggedFiles();
        bool IsFileUnderObject(ISolvaTraNodeObject nodeObject);

        /// <summary>
        /// Passing isDirty false clears the edited mark. The conflict row does this after keeping
        /// its copy and before downloading the server's.
        /// </summary>
        void FlagFile(SolvaTraFileMetadata fileMetadata, bool isDirty);
        bool IsFileFlagged(SolvaTraFileMetadata fileMetadata);
        void MarkPermanent(SolvaTraFileMetadata fileMetadata, bool isPermanent);
        bool IsFileMarkedPermanent(SolvaTraFileMetadata fileMetadata);

        void SetStatus(ServerStatuses status);
        void CheckServerStatusNow();
        void StartMonitor();
        ServerStatuses CurrentStatus { get; }
        event EventHandler<StatusEventArgs> StatusChanged;
        event EventHandler<StatusEventArgs> AfterStatusChanged;

        void MergeOfflineFiles();
        void CheckForUpdatesInCache();
        void PostponeMergeForm(TimeSpan timeToPostpone);

        bool IsSupportOfflineMode { get; set; }
        bool IsAutoUpdateCache { get; set; }
        int AutoUpdateCacheIntervalInSeconds { get; set; }
        int MaxNumberOfFilesInCache { get; set; }
    }
}
