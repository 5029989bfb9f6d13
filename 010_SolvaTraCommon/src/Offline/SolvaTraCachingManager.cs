namespace SolvaTra.Common.Offline
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using SolvaTra.Common.Config;
    using SolvaTra.Common.Core;
    using SolvaTra.Common.Interfaces;
    using SolvaTra.Common.Log;
    using SolvaTra.Common.Objects;
    using SolvaTra.Common.Utilities;
    using SolvaTra.Resources;
    using System.Xml.Linq;

    /// <summary>
    /// This is the main offline manager.
    /// It contains the offline cache and saves all the needed data.
    /// Don't call the ctor, instead call the instance property.
    /// </summary>
    public class SolvaTraCachingManager : ISolvaTraCachingManager
    {
        /// <summary>
        /// The offline xml filename.
        /// </summary>
        private const string OfflineXmlFilename = ".solvatra_metadata";

        /// <summary>
        /// The default offline check interval, use the value from the config
        /// </summary>
        private const int DefaultOfflineCheckInterval = 30000;

        /// <summary>
        /// The default auto update cache interval in seconds, use the value from the config
        /// </summary>
        private const int DefaultAutoUpdateCacheIntervalInSeconds = 3600;
        
        /// <summary>
        /// The default max number of files in cache, use the value from the config
        /// </summary>
        private const int DefaultMaxNumberOfFilesInCache = 20;

        /// <summary>
        /// The offline cache.
        /// </summary>
        private readonly CacheStructureXmlHandler offlineCache;

        /// <summary>
        /// The Offline files folder.
        /// </summary>
        private readonly string offlineFilesFolder;

        /// <summary>
        /// The offline check monitor.
        /// </summary>
        private readonly OfflineCheckMonitor offlineCheckMonitor;

        /// <summary>
        /// Indicates whether merge form is showing.
        /// </summary>
        private bool mergeFormIsShowing;

        /// <summary>
        /// The instance.
        /// </summary>
        private static ISolvaTraCachingManager instance;

        /// <summary>
        /// Indicates whether this is the first time the status has changed
        /// </summary>
        private bool firstTimeStatusChanged = true;

        /// <summary>
        /// Indicates whether offline support is on.
        /// </summary>
        private bool isSupportOfflineMode;

        /// <summary>
        /// Indicates whether the monitor has already started to work.
        /// </summary>
        private bool isMonitorStarted;

        #region ISolvaTraCachingManager Members

        /// <summary>
        /// Used to get cached workspaces for the service provider.
        /// <remarks>Should be used only for the sharepoint digger provider.</remarks>
        /// </summary>
        /// <param name="providerId">
        /// The provider id.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SolvaTraWorkspace> GetWorkspacesStructure(string providerId)
        {
            // return null if there is no offline cache structure xml file.
            try
            {
                // Every cache access locks the same handler object, which also serialises disk and
                // network work done inside these sections.
                lock (this.offlineCache)
                {
                    return this.offlineCache.GetWorkspaceStructure(providerId);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.GetWorkspacesStructure: ", ex);
            }

            // Null here means the lookup failed; the handler decides what an empty cache returns.
            return null;
        }
        
        /// <summary>
        /// Sets the current status directly.
        /// </summary>
        /// <param name="status">
        /// The status.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetStatus(ServerStatuses status)
        {
            this.offlineCheckMonitor.SetStatus(status);
        }

        /// <summary>
        /// Gets all the folders that have the provider id and the folder parent id as the given arguments
        /// </summary>
        /// <param name="providerId">The provider unique id</param>
        /// <param name="workspaceId">The workspace unique id</param>
        /// <returns>A list of folders if there aren't then an empty list</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SolvaTraFolder> GetFolderStructure(string providerId, string workspaceId)
        {
            // return an empty list if there is no offline cache structure xml file.
            try
            {
                lock (this.offlineCache)
                {
                    return this.offlineCache.GetFolderStructure(providerId, workspaceId);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.GetFolderStructure: ", ex);
            }

            // Returns null on error even though the existing comment says an empty list is
            // returned.
            return null;
        }

        /// <summary>
        /// Gets all the files that are under the folder and that are under the same provider
        /// </summary>
        /// <param name="folder">The folder metadata to start from</param>
        /// <returns>A list of files if there aren't then an empty list</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SolvaTraFileMetadata> GetFilesFromFolderStructure(SolvaTraFolder folder)
        {
            // return an empty list if there is no offline cache structure xml file
            try
            {
                lock (this.offlineCache)
                {
                    var result = new List<SolvaTraFileMetadata>();
                    // The folder must carry its service provider, otherwise this throws and null
                    // is returned.
                    var files = this.offlineCache.GetFilesFromFolderStructure(folder, folder.ServiceProvider.UniqueId);
                    if (files != null)
                    {
                        foreach (var fileId in files)
                        {
                            result.Add(this.offlineCache.GetFileFromFileStructure(fileId));
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.GetFilesFromFolderStructure: ", ex);
            }

            return null;
        }

        /// <summary>
        /// Sets the workspace structure with the provider id as the given provider id.
        /// If the provider already has a structure in the xml then it will be replaced (not merged).
        /// <remarks>
        /// this method will take the items in 'workspaces' based on the state of isRecursive,
        /// and place \ replace those items in the specific provider id place in the xml.
        /// This method shouldn't be use for other providers except for sharepoint
        /// </remarks>
        /// </summary>
        /// <param name="workspaces">
        /// The workspaces.
        /// </param>
        /// <param name="providerId">
        /// The provider id.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetWorkspaceStructure(List<SolvaTraWorkspace> workspaces, string providerId)
        {
            try
            {
                lock (this.offlineCache)
                {
                    this.offlineCache.MergeWorkspaceStructure(workspaces, providerId);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.SetWorkspaceStructure: ", ex);
            }
        }

        /// <summary>
        /// Sets the folder structure with the provider id as the given provider id
        /// <remarks>
        /// this method will take the items in 'folders' based on the state of isRecursive,
        /// and place \ replace those items in the specific provider id place in the xml.
        /// </remarks>
        /// </summary>
        /// <param name="folders">
        /// The folders.
        /// </param>
        /// <param name="providerId">
        /// The provider id.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetFolderStructure(List<SolvaTraFolder> folders, string providerId)
        {
            try
            {
                this.SetFolderStructure(folders, providerId, null);
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.SetFolderStructure: ", ex);
            }
        }

        /// <summary>
        /// Sets the folder structure with the provider id and parent Id as the given provider id
        /// </summary>
        /// <param name="folders">The folders.</param>
        /// <param name="providerId">The provider id.</param>
        /// <param name="workspaceId">The work space id.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetFolderStructure(List<SolvaTraFolder> folders, string providerId, string workspaceId)
        {
            try
            {
                lock (this.offlineCache)
                {
                    this.offlineCache.MergeFolderStructure(folders, providerId, workspaceId, true);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.SetFolderStructure: ", ex);
            }
        }

        /// <summary>
        /// Sets the sub folder structure with the provider id and parent Id as the given provider id
        /// </summary>
        /// <param name="folders">The folders.</param>
        /// <param name="providerId">The provider id.</param>
        /// <param name="folderId">The parent folder id.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetSubFolderStructure(List<SolvaTraFolder> folders, string providerId, string folderId)
        {
            try
            {
                lock (this.offlineCache)
                {
                    this.offlineCache.MergeFolderStructure(folders, providerId, folderId, false);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.SetSubFolderStructure: ", ex);
            }
        }

        /// <summary>
        /// Gets the baseline path.
        /// </summary>
        /// <param name="metaData">
        /// The metadata.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetBaselinePath(SolvaTraFileMetadata metaData)
        {
            try
            {
                lock (this.offlineCache)
                {
                    return this.offlineCache.GetBaseLine(metaData.UniqueIdWithProviderId);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.GetBaselinePath: ", ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <param name="fileMetadata">The file metadata.</param>
        /// <returns>
        /// The ms office file metadata or null.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SolvaTraFile GetFile(SolvaTraFileMetadata fileMetadata)
        {
            try
            {
                lock (this.offlineCache)
                {
                    var cachedMetadata = this.offlineCache.GetFileFromFileStructure(fileMetadata.UniqueIdWithProviderId);
                    // The caller's path wins only while the file still exists; otherwise the
                    // cached entry's path is used. If the file is not cached at all,
                    // cachedMetadata is null and this throws into the catch, returning null.
                    if (fileMetadata.OfflineUri == null || !File.Exists(fileMetadata.OfflineUri))
                    {
                        fileMetadata.OfflineUri = cachedMetadata.OfflineUri;
                    }

                    SolvaTraFile result = null;
                    if (File.Exists(fileMetadata.OfflineUri))
                    {
                        var fileName = fileMetadata.Name;
                        var fileExtension = Path.GetExtension(fileName);
                        // The temp copy needs an extension so the opening application recognises
                        // the type. When the display name has none, it is taken from the cached
                        // file's name.
                        if (string.IsNullOrEmpty(fileExtension))
                        {
                            fileExtension = Path.GetExtension(fileMetadata.OfflineUri);
                            fileName += fileExtension;
                        }

                        var tempFile = TempFileHandler.GetByFileName(fileName);
                        // The caller always works on a temp copy, never on the cached file itself,
                        // so edits reach the cache only through StoreFile.
                        File.Copy(fileMetadata.OfflineUri, tempFile.FilePath);

                        var offlineBaselinePath = fileMetadata.OfflineUri + "_baseline";
                        var tempBaselinePath = tempFile.FilePath + "_baseline";
                        if (File.Exists(offlineBaselinePath))
                        {
                            // The side-by-side baseline is moved, not shared. A second GetFile for
                            // the same file will not find it next to the cached copy.
                            File.Copy(offlineBaselinePath, tempBaselinePath);
                            File.Delete(offlineBaselinePath);
                        }

                        result = new SolvaTraFile(fileMetadata) { LocalFilePath = tempFile.FilePath, Name = fileMetadata.Name };
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.GetFile: ", ex);
            }

            return null;
        }

        /// <summary>
        /// Stores the file.
        /// </summary>
        /// <param name="fileMetadata">
        /// The metadata.
        /// </param>
        /// <param name="localPath">
        /// The local file.
        /// </param>
        /// <param name="saveBaseLine">
        /// Determines whether to save the baseline of the file.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StoreFile(SolvaTraFileMetadata fileMetadata, string localPath, bool saveBaseLine)
        {
            try
            {
                if (!this.IsSupportOfflineMode)
                {
                    return;
                }

                lock (this.offlineCache)
                {
                    // The caller's metadata may arrive without an offline path; the cached entry
                    // supplies it so the old copy can be found and deleted below.
                    if (fileMetadata.OfflineUri == null)
                    {
                        var file = this.offlineCache.GetFileFromFileStructure(fileMetadata.UniqueIdWithProviderId);
                        if (file != null)
                        {
                            fileMetadata.OfflineUri = file.OfflineUri;
                        }
                    }

                    // copy file to offline
                    var newOfflineUri = this.CopyToOffline(localPath);

                    // set offline uri to be the new file uri
                    var oldOfflineUri = fileMetadata.OfflineUri;
                    fileMetadata.OfflineUri = newOfflineUri;

                    // get old baseline
                    var oldBaselineUri = this.offlineCache.GetBaseLine(fileMetadata.UniqueIdWithProviderId);

                    // save file to cache
                    this.offlineCache.StoreFile(fileMetadata);

                    // save baseline
                    if (saveBaseLine)
                    {
                        // The baseline is a second, separate copy of the local file, so the cached
                        // copy and the baseline never share one path.
                        var baselineUri = this.CopyToOffline(localPath);
                        this.offlineCache.SetBaseLine(fileMetadata.UniqueIdWithProviderId, baselineUri);
                        if (!string.IsNullOrEmpty(oldBaselineUri) && File.Exists(oldBaselineUri))
                        {
                            File.Delete(oldBaselineUri);
                        }
                    }
                    else
                    {
                        // Writes the previous baseline back explicitly, since StoreFile alone may
                        // not keep it.
                        this.offlineCache.SetBaseLine(fileMetadata.UniqueIdWithProviderId, oldBaselineUri);
                    }

                    // delete old file
                    if (!string.IsNullOrEmpty(oldOfflineUri))
                    {
                        if (File.Exists(oldOfflineUri))
                        {
                            File.Delete(oldOfflineUri);
                        }

                        // if there's baseline change it's uri
                        var oldFileBaseline = oldOfflineUri + "_baseline";
                        if (File.Exists(oldFileBaseline))
                        {
                            // File.Copy throws if the target already exists. Because the new name
                            // is a fresh Guid, the target is not expected to exist.
                            File.Copy(oldFileBaseline, newOfflineUri + "_baseline");
                            File.Delete(oldFileBaseline);
                        }
                    }

                    // check with config if we need to delete files from cache
                    IList<string> exceededFiles = this.GetExceededNotPermanentFilesFromCache();
                    foreach (var exceededFileId in exceededFiles)
                    {
                        SolvaTraFileMetadata exceededFile = this.offlineCache.GetFileFromFileStructure(exceededFileId);
                        if (exceededFile != null)
                        {
                            this.RemoveFileFromCache(exceededFile.Provider.UniqueId, exceededFileId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.StoreFile: ", ex);
            }
        }

        /// <summary>
        /// Flags the file. usually this is used for spotting unsaved changes
        /// </summary>
        /// <param name="fileMetadata">The file metadata.</param>
        /// <param name="isDirty">if set to <c>true</c> [is dirty].</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FlagFile(SolvaTraFileMetadata fileMetadata, bool isDirty)
        {
            try
            {
                lock (this.offlineCache)
                {
                    this.offlineCache.FlagFile(fileMetadata.UniqueIdWithProviderId, isDirty);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.FlagFile ", ex);
            }
        }

        /// <summary>
        /// Marks/Unmarks the permanent.
        /// </summary>
        /// <param name="fileMetadata">The file metadata.</param>
        /// <param name="isPermanent">if set to <c>true</c> [is permanent].</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void MarkPermanent(SolvaTraFileMetadata fileMetadata, bool isPermanent)
        {
            try
            {
                // first get the file if it isn't cached yet
                if (isPermanent)
                {
                    SolvaTraFileMetadata file;
                    // The lock is released before the fetch so that a slow download does not block
                    // other cache calls.
                    lock (this.offlineCache)
                    {
                        file = this.offlineCache.GetFileFromFileStructure(fileMetadata.UniqueIdWithProviderId);
                    }

                    if (file == null)
                    {
                        var waitLabel = GalriTo.Instance.GetStringResource("MarkPermanentWaitLabel");
                        var ex = WaitFormHandler.RunWithWaitForm(waitLabel, () => fileMetadata.Provider.GetFile(fileMetadata));
                        if (ex != null)
                        {
                            LoggerManager.Logger.Error("Method: Offline Caching Manager.MarkPermanent. ", ex);
                            return;
                        }
                    }
                }

                lock (this.offlineCache)
                {
                    this.offlineCache.MarkFilePermanent(fileMetadata.UniqueIdWithProviderId, isPermanent);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: OfflineCachingManager.MarkPermanent: ", ex);
            }
        }

        /// <summary>
        /// Determines whether [is file marked permanent] [the specified metadata].
        /// </summary>
        /// <param name="fileMetadata">
        /// The metadata.
        /// </param>
        /// <returns>
        /// True if it is, False otherwise. 
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsFileMarkedPermanent(SolvaTraFileMetadata fileMetadata)
        {
            try
            {
                lock (this.offlineCache)
                {
                    return this.offlineCache.IsFileMarkedAsPermanent(fileMetadata.UniqueIdWithProviderId);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.IsFileMarkedPermanent: ", ex);
            }

            return false;
        }

        /// <summary>
        /// Gets the offline file meta data.
        /// </summary>
        /// <param name="offlineFileId">The offline file id.</param>
        /// <returns>The file meta data.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SolvaTraFileMetadata GetOfflineFileMetadata(string offlineFileId)
        {
            try
            {
                lock (this.offlineCache)
                {
                    return this.offlineCache.GetFileFromFileStructure(offlineFileId);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.GetOfflineFileMetadata: ", ex);
            }

            return null;
        }

        /// <summary>
        /// Gets the flagged files.
        /// </summary>
        /// <returns>The list of offline metadata.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SolvaTraFileMetadata> GetFlaggedFiles()
        {
            try
            {
                lock (this.offlineCache)
                {
                    var result = new List<SolvaTraFileMetadata>();
                    var flaggedFileIds = this.offlineCache.GetFlaggedFiles();
                    foreach (var flaggedFileId in flaggedFileIds)
                    {
                        var metadata = this.offlineCache.GetFileFromFileStructure(flaggedFileId);
                        // Only flagged files whose type belongs to the provider's current
                        // application are returned. A flagged id with no cached entry throws here
                        // and the whole call returns null.
                        var applicationFileTypes = SolvaTraObjectHelper.GetFileTypesForApplication(metadata.Provider.CurrentApplication);
                        if (applicationFileTypes.Contains(SolvaTraObjectHelper.GetTypeFromExtension(metadata.OfflineUri)))
                        {
                            result.Add(metadata);
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.GetFlaggedFiles: ", ex);
            }

            return null;
        }

        /// <summary>
        /// Used to remove a provider from the cache.
        /// Delete the baseline, current file, metadata etc.
        /// </summary>
        /// <param name="provider">The service provider</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveProviderFromCache(ISolvaTraServiceProvider provider)
        {
            try
            {
                lock (this.offlineCache)
                {
                    // Each file is deleted together with its baseline before the folder entries
                    // for the provider are dropped.
                    var providerFileIds = this.offlineCache.GetFilesByProvider(provider.UniqueId);
                    foreach (var providerFileId in providerFileIds)
                    {
                        this.RemoveFileFromCache(provider.UniqueId, providerFileId);
                    }

                    // remove from folder structure
                    this.offlineCache.RemoveAllFoldersFromFolderStructureByProviderId(provider.UniqueId);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.RemoveProviderFromCache: ", ex);
            }
        }

        /// <summary>
        /// Determines whether [is file flagged] [the specified file metadata].
        /// </summary>
        /// <param name="fileMetadata">The file metadata.</param>
        /// <returns>
        ///   <c>true</c> if [is file flagged] [the specified file metadata]; otherwise, <c>false</c>.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsFileFlagged(SolvaTraFileMetadata fileMetadata)
        {
            try
            {
                lock (this.offlineCache)
                {
                    return this.offlineCache.IsFileFlagged(fileMetadata.UniqueIdWithProviderId);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.IsFileFlagged: ", ex);
            }

            return false;
        }

        /// <summary>
        /// Checks the server status now.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CheckServerStatusNow()
        {
            try
            {
                if (!this.IsSupportOfflineMode)
                {
                    return;
                }

                this.offlineCheckMonitor.CheckNow(true);
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.CheckServerStatusNow: ", ex);
            }
        }

        /// <summary>
        /// Gets the current status.
        /// </summary>
        /// <value>
        /// The current status.
        /// </value>
        public ServerStatuses CurrentStatus
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Reports Unknown whenever offline mode is inactive, regardless of what the
                // monitor last saw.
                if (!this.IsSupportOfflineMode)
                {
                    return ServerStatuses.Unknown;
                }

                return this.offlineCheckMonitor.CurrentStatus;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is support offline mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is support offline mode]; otherwise, <c>false</c>.
        /// </value>
        public bool IsSupportOfflineMode
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // if the monitor doesn't run then it doesn't support offline mode
                if (this.isMonitorStarted && this.isSupportOfflineMode)
                {
                    return true;
                }

                return false;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set 
            {
                this.isSupportOfflineMode = value;
            }
        }

        /// <summary>
        /// Occurs when [status changed].
        /// </summary>
        public event EventHandler<StatusEventArgs> StatusChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                this.offlineCheckMonitor.StatusChanged += value;
            }         

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                this.offlineCheckMonitor.StatusChanged -= value;
            }
        }

        /// <summary>
        /// Occurs when [after status changed].
        /// </summary>
        public event EventHandler<StatusEventArgs> AfterStatusChanged 
        { 
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                this.offlineCheckMonitor.AfterStatusChanged += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                this.offlineCheckMonitor.AfterStatusChanged -= value;
            }
        }

        /// <summary>
        /// Merges with source files.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void MergeOfflineFiles()
        {
            try
            {
                if (!this.IsSupportOfflineMode)
                {
                    return;
                }

                if (this.CurrentStatus == ServerStatuses.Online)
                {
                    var files = this.GetFlaggedFiles();
                    // Copied before the loop, which is needed because entries are removed from
                    // conflictedFiles while files is being enumerated. If GetFlaggedFiles returned
                    // null, this throws before the null check below and lands in the outer catch.
                    var conflictedFiles = files.ToList();
                    if (files != null && files.Count > 0)
                    {
                        LoggerManager.Logger.Info("Method: Offline caching manager.MergeWithSourceFiles: There are {0} flagged files", files.Count);

                        foreach (var flaggedFile in files)
                        {
                            try
                            {
                                var documentState = DocumentState.GetByMetadata(flaggedFile);
                                var serviceProvider = flaggedFile.Provider;
                                string updateToken = flaggedFile.UpdateToken;
                                // An open document's current token takes precedence over the
                                // cached one, because that document may have picked up newer
                                // server versions since it was cached.
                                if (documentState != null)
                                {
                                    updateToken = documentState.CurrentUpdateToken;
                                }

                                var fileUpdate = serviceProvider.GetFileUpdate(flaggedFile, updateToken);
                                // A null update means the server copy has not changed since that
                                // token, so the local edits can be uploaded directly without a
                                // merge. Any file with a server change stays in conflictedFiles
                                // and goes to the merge form.
                                if (fileUpdate == null)
                                {
                                    // no update needed remove from conflicted files
                                    // and merge the files
                                    conflictedFiles.Remove(flaggedFile);
                                    LoggerManager.Logger.Info("Method: Offline caching manager.MergeWithSourceFiles: Merging {0}", flaggedFile);
                                    // Taken synchronously while still holding this thread; only
                                    // the upload itself runs asynchronously.
                                    var file = this.GetFile(flaggedFile);
                                    var fileMetadata = flaggedFile;

                                    // we're doing this so the status bubble will show.
                                    AsyncRunner.RunAsync(
                                        () =>
                                        {
                                            if (documentState != null)
                                            {
                                                documentState.StartFileUpdate();
                                            }

                                            SolvaTraFileMetadata updatedMetadata = null;
                                            try
                                            {
                                                updatedMetadata = serviceProvider.UpdateFile(fileMetadata, file.LocalFilePath, true);
                                                // The uploaded edit is the cache's new baseline and no longer waits.
                                                this.StoreFile(updatedMetadata, file.LocalFilePath, true);
                                                this.FlagFile(updatedMetadata, false);
                                            }
                                            finally
                                            {
                                                if (documentState != null)
                                                {
                                                    if (updatedMetadata != null)
                                                    {
                                                        documentState.DocumentMetadataUpdated(updatedMetadata);
                                                    }

                                                    documentState.StopFileUpdate();
                                                }
                                            }
                                        },
                                        (ex) =>
                                        {
                                            if (ex != null)
                                            {
                                                LoggerManager.Logger.Error("Method: Offline caching manager.MergeWithSourceFiles: Error while trying to merge file {0}, {1} ", ex, fileMetadata);
                                            }
                                        });
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggerManager.Logger.Error("Method: Offline caching manager.MergeWithSourceFiles: Error while trying to merge file ", ex, flaggedFile);
                            }
                        }
                    }

                    // Shows at most one merge form at a time, and only when no postpone time has
                    // been set. Once PostponeMergeForm sets a time, this check blocks the form
                    // here.
                    if (!this.mergeFormIsShowing && conflictedFiles.Any())
                    {
                        if (this.offlineCheckMonitor.NextTimeToShowMergeForm == default(DateTime))
                        {
                            UIThreadHelper.RunInUIThread(new Action(() => 
                                { 
                                    using (var mergeOfflineFilesForm = new MergeOfflineFilesForm())
                                    {
                                        // Set inside the UI-thread action, so a second call
                                        // arriving before the action runs may still queue another
                                        // form.
                                        this.mergeFormIsShowing = true;
                                        mergeOfflineFilesForm.RefreshFiles(conflictedFiles); 
                                    }

                                    this.mergeFormIsShowing = false;
                                }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline caching manager.MergeWithSourceFiles: ", ex);
            }
        }

        /// <summary>
        /// Starts checking for updates in the cache.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CheckForUpdatesInCache()
        {
            try
            {
                // The whole pass, including network calls for every file, runs under the cache
                // lock, so other cache calls wait until it finishes.
                lock (this.offlineCache)
                {
                    LoggerManager.Logger.Debug("Method: Offline caching manager.CheckForUpdates: Checking for updates in cached files", new object[] { });
                    // The query accepts every cached file, permanent or not.
                    var cachedFileIds = this.offlineCache.GetFilesByQuery((o) => true);
                    foreach (var cachedFileId in cachedFileIds)
                    {
                        try
                        {
                            var metadata = this.offlineCache.GetFileFromFileStructure(cachedFileId);
                            var documentState = DocumentState.GetByMetadata(metadata);

                            // don't check if its open in another instance
                            if (!this.IsFileFlagged(metadata) && documentState == null)
                            {
                                // Non-null only when the server has a newer version. GetFile is
                                // then expected to refresh the cached copy through the provider.
                                metadata = metadata.Provider.GetFileUpdate(metadata, metadata.UpdateToken);
                                if (metadata != null)
                                {
                                    LoggerManager.Logger.Info(string.Format("Method: Offline caching manager.CheckForUpdates: there's an update for {0}", metadata), new object[] { });
                                    metadata.Provider.GetFile(metadata);
                                }
                            }
                        }
                        catch (Exception fileException)
                        {
                            LoggerManager.Logger.Error("Method: Offline caching manager.CheckForUpdates: error while check for and updates file " + cachedFileId + ": ", fileException);
                        }
                    }

                    LoggerManager.Logger.Debug("Method: Offline caching manager.CheckForUpdates: Done checking for updates in cached files", new object[] { });
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline caching manager.CheckForUpdates: ", ex);
            }
        }

        /// <summary>
        /// This method postpones the merge form.
        /// </summary>
        /// <param name="timeToPostpone">
        /// The time to postpone.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PostponeMergeForm(TimeSpan timeToPostpone)
        {
            try
            {
                // Uses local time, and the value is compared against the monitor's stored time.
                var nextTime = DateTime.Now + timeToPostpone;
                this.offlineCheckMonitor.NextTimeToShowMergeForm = nextTime;
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.PostponeMergeForm: ", ex);
            }
        }

        /// <summary>
        /// Starts the offline check monitor and data transfer in the IOC (configured or not).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StartMonitor()
        {
            try
            {
                this.offlineCheckMonitor.Start();
                this.isMonitorStarted = true;
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.StartMonitor: ", ex);
            }
        }

        /// <summary>
        /// Removes the file.
        /// </summary>
        /// <param name="metaData">The meta data.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveFile(SolvaTraFileMetadata metaData)
        {
            try
            {
                this.RemoveFileFromCache(metaData.Provider.UniqueId, metaData.UniqueIdWithProviderId);
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.RemoveFile: ", ex);
            }
        }

        /// <summary>
        /// Determines whether or not there is a file offline under the following object
        /// </summary>
        /// <param name="nodeObject">The node object.</param>
        /// <returns>True if found or false otherwise</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsFileUnderObject(ISolvaTraNodeObject nodeObject)
        {
            try
            {
                if (nodeObject == null || nodeObject.ServiceProvider == null)
                {
                    return false;
                }

                string uniqueId = nodeObject.UniqueId;
                string providerId = nodeObject.ServiceProvider.UniqueId;
                lock (this.offlineCache)
                {
                    return this.offlineCache.IsFileUnderObject(uniqueId, providerId);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Method: Offline Caching Manager.IsFileUnderObject: ", ex);
            }

            return false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether automatic update cache is turned on or off.
        /// </summary>
        /// <value>
        /// <c>true</c> if [is automatic update cache]; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoUpdateCache
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ConfigManager.IsSettingTrue(ConfigManager.SettingName.IsAutoUpdateCache);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                ConfigManager.SetSetting(ConfigManager.SettingName.IsAutoUpdateCache, value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the automatic update cache interval, this rule is only relevant when auto update cache is on.
        /// </summary>
        /// <value>
        /// The automatic update cache interval in seconds.
        /// </value>
        public int AutoUpdateCacheIntervalInSeconds
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                string settingValue = ConfigManager.GetSetting(ConfigManager.SettingName.AutoUpdateCacheIntervalInSeconds);
                int interval;
                // Any unparsable value falls back to 3600 seconds (one hour). A parsed value is
                // returned as is, including zero or negatives.
                if (!int.TryParse(settingValue, out interval))
                {
                    return DefaultAutoUpdateCacheIntervalInSeconds;
                }

                return interval;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                ConfigManager.SetSetting(ConfigManager.SettingName.AutoUpdateCacheIntervalInSeconds, value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the max number of files in cache. (the offline cache won't have more files than this).
        /// </summary>
        /// <value>
        /// The max number of files in cache.
        /// </value>
        public int MaxNumberOfFilesInCache
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                string settingValue = ConfigManager.GetSetting(ConfigManager.SettingName.MaxNumberOfFilesInCache);
                int maxFiles;
                // Any unparsable value falls back to 20 files. A parsed zero makes every
                // non-permanent file eligible for eviction.
                if (!int.TryParse(settingValue, out maxFiles))
                {
                    return DefaultMaxNumberOfFilesInCache;
                }

                return maxFiles;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                ConfigManager.SetSetting(ConfigManager.SettingName.MaxNumberOfFilesInCache, value.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Removes the file from cache.
        /// </summary>
        /// <param name="providerId">
        /// The provider id.
        /// </param>
        /// <param name="fileId">
        /// The file id.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RemoveFileFromCache(string providerId, string fileId)
        {
            // get baseline if there is
            lock (this.offlineCache)
            {
                // The baseline path has to be read before RemoveFile, because after removal the
                // structure may no longer hold the entry that points to it.
                var baselineUri = this.offlineCache.GetBaseLine(fileId);

                // remove from file structure
                var fileUri = this.offlineCache.RemoveFile(providerId, fileId);

                // delete from offline folder
                if (File.Exists(fileUri))
                {
                    File.Delete(fileUri);
                }

                // delete baseline
                if (File.Exists(baselineUri))
                {
                    File.Delete(baselineUri);
                }
            }
        }

        /// <summary>
        /// Copies the file to offline folder and returns the new path.
        /// </summary>
        /// <param name="localFilename">
        /// The local filename.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string CopyToOffline(string localFilename)
        {
            var guid = Guid.NewGuid().ToString();
            var offlineName = guid;
            var extension = Path.GetExtension(localFilename);

            // The Guid name keeps copies of files with the same name from colliding. Only the
            // extension is kept, so the file type stays recognisable.
            var offlinePath = Path.Combine(this.offlineFilesFolder, offlineName + extension);
            File.Copy(localFilename, offlinePath);
            return offlinePath;
        }

        /// <summary>
        /// Gets all the not permanent files that are exceeded from the max number of not permanent files in cache from the offline cache.
        /// </summary>
        /// <returns>
        /// A list of the not permanent exceeded files.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IList<string> GetExceededNotPermanentFilesFromCache()
        {
            lock (this.offlineCache)
            {
                var placeHolders = new Dictionary<string, DateTime>();
                var notPermanentFiles = this.offlineCache.GetAllNotPermanentFilesAndLastAccessed();
                if (notPermanentFiles.Count > this.MaxNumberOfFilesInCache)
                {
                    // Only the surplus over the limit is evicted, and only files not marked
                    // permanent are counted. Example: 25 non-permanent files with a limit of 20
                    // gives 5 files to evict.
                    var exceededCount = notPermanentFiles.Count - this.MaxNumberOfFilesInCache;
                    KeyValuePair<string, DateTime> latestAccessed = default(KeyValuePair<string, DateTime>);
                    bool needsRecalculation = true;

                    // Keeps the exceededCount least recently accessed files in placeHolders: once
                    // it is full, a file accessed earlier than the newest entry there replaces
                    // that entry. This is a single pass with no full sort of the cache.
                    foreach (var notPermanentFile in notPermanentFiles)
                    {
                        if (placeHolders.Count < exceededCount)
                        {
                            placeHolders.Add(notPermanentFile.Key, notPermanentFile.Value);
                        }
                        else
                        {
                            // recalculate the latest accessed file in placeHolders when needed.
                            if (needsRecalculation)
                            {
                                // Scanning placeHolders for its newest entry costs a full pass, so
                                // it is repeated only after a swap has changed the set.
                                latestAccessed = this.GetLatestAccessedTimeFromDictionary(placeHolders);
                                needsRecalculation = false;
                            }

                            // Strictly earlier only; a file with the same last-access time as the
                            // newest placeholder does not displace it.
                            if (latestAccessed.Value > notPermanentFile.Value)
                            {
                                // replace the values with new values
                                placeHolders.Add(notPermanentFile.Key, notPermanentFile.Value);
                                placeHolders.Remove(latestAccessed.Key);
                                needsRecalculation = true;
                            }
                        }
                    }
                }

                // Returns an empty list when the cache is within the limit, so callers may loop
                // over the result without a null check.
                return new List<string>(placeHolders.Keys);
            }
        }

        /// <summary>
        /// Gets the latest accessed time from dictionary.
        /// </summary>
        /// <param name="fileToLastAccessedTime">
        /// The file to last accessed time.
        /// </param>
        /// <returns>
        /// the latest time to be accessed.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private KeyValuePair<string, DateTime> GetLatestAccessedTimeFromDictionary(Dictionary<string, DateTime> fileToLastAccessedTime)
        {
            var latest = new KeyValuePair<string, DateTime>();
            foreach (var entry in fileToLastAccessedTime)
            {
                // An empty key marks the default KeyValuePair, so the first entry always seeds the
                // result. An entry whose key is null or empty would be overwritten by the next
                // entry whatever its time.
                if (string.IsNullOrEmpty(latest.Key))
                {
                    latest = entry;
                }
                else
                {
                    if (latest.Value < entry.Value)
                    {
                        latest = entry;
                    }
                }
            }

            return latest;
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static ISolvaTraCachingManager Instance
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Lazy creation without a lock, so two threads making the first call at the same
                // time could each build an instance.
                if (instance == null)
                {
                    instance = new SolvaTraCachingManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="SolvaTraCachingManager"/> class from being created.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private SolvaTraCachingManager()
        {
            // The offline setting defaults to on when missing or unparsable. Even so,
            // IsSupportOfflineMode reports false until StartMonitor succeeds.
            this.firstTimeStatusChanged = true;
            var supportOfflineSetting = ConfigManager.GetSetting(ConfigManager.SettingName.IsSupportOfflineMode);
            bool supportOffline;
            if (!bool.TryParse(supportOfflineSetting, out supportOffline))
            {
                supportOffline = true;
            }

            this.IsSupportOfflineMode = supportOffline;
            // The cache folder and its metadata share this single name under the app data path.
            this.offlineFilesFolder = Path.Combine(CommonUtilities.AppDataPath, OfflineXmlFilename);
            this.offlineCache = new CacheStructureXmlHandler(this.offlineFilesFolder);
            var checkIntervalSetting = ConfigManager.GetSetting(ConfigManager.SettingName.OfflineCheckInterval);
            int checkInterval;
            if (!int.TryParse(checkIntervalSetting, out checkInterval))
            {
                checkInterval = DefaultOfflineCheckInterval;
            }

            // The config interval is in milliseconds; the default of 30000 is a check every 30
            // seconds.
            this.offlineCheckMonitor = new OfflineCheckMonitor(new TimeSpan(0, 0, 0, 0, checkInterval));
            this.StatusChanged += this.StatusChangedHandler;
            this.AfterStatusChanged += this.AfterStatusChangedHandler;

            // A flagged file saved elsewhere is removed from the cache so its offline edits are
            // not later uploaded over the server copy.
            DocumentState.OnDocumentSavedToDifferentLocation += (state) => 
                {
                    var isFlagged = this.IsFileFlagged(state.FileMetadata);
                    if (isFlagged)
                    {
                        this.RemoveFile(state.FileMetadata);
                    }
                };
            DocumentState.OnDocumentBeforeMonitor += (state, args) => 
                { 
                    // While offline, the cancel flag on the event args is set to stop monitoring
                    // the document.
                    if (this.CurrentStatus == ServerStatuses.Offline) 
                    {
                        args.CancelMonitor = true;
                    }
                };
        }

        /// <summary>
        /// Handles the status changed event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void StatusChangedHandler(object sender, StatusEventArgs e)
        {
            if (e.ServerStatus == ServerStatuses.Online)
            {
                foreach (var affected in DocumentState.GetAll())
                {
                    if (affected.FileMetadata != null)
                    {
                        LoggerManager.Logger.Info("Method: Offline caching manager.StatusChangeHandler. Checking documents for changes after going into offline mode.", new object[] { });
                        var metadata = affected.FileMetadata.Provider.GetFileMetadata(affected.FileMetadata.UniqueId);
                        // An unchanged token means nobody changed the file on the server while it
                        // was offline, so the document can take the fresh metadata without a
                        // conflict.
                        if (metadata.UpdateToken == affected.CurrentUpdateToken)
                        {
                            LoggerManager.Logger.Info("Method: Offline caching manager.StatusChangeHandler. Notifying that file has not been updated at the first time of going offline.", new object[] { });
                            affected.DocumentMetadataUpdated(metadata);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the status changed event after the service provider's method is over.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AfterStatusChangedHandler(object sender, StatusEventArgs e)
        {
            // The very first status notification is shown only when it is Offline. After that,
            // every change is announced.
            if (!this.firstTimeStatusChanged || e.ServerStatus == ServerStatuses.Offline)
            {
                // if there are no online documents don't show the popup.
                bool hasOnlineDocuments = false;
                IEnumerable<DocumentState> documentStates = DocumentState.GetAll();
                foreach (var documentState in documentStates)
                {
                    // Only documents opened from a server count; purely local files do not trigger
                    // the popup.
                    if (!documentState.IsLocal)
                    {
                        hasOnlineDocuments = true;
                    }
                }

                if (hasOnlineDocuments)
                {
                    // The popup is taken from the first registered provider, whichever document is
                    // affected; this fails if no provider is registered.
                    var serviceProvider = ServiceProviderFactory.GetAllProviderInstances()[0];
                    var popupNotifier = serviceProvider.UIManager.GetPopupNotifier();
                    string message;
                    if (e.ServerStatus == ServerStatuses.Offline)
                    {
                        message = string.Format("The server is currently unavailable. All changes will be saved locally and will be uploaded at a later time.{0}Continuing editing the currently opened files is recommended.", Environment.NewLine);
                    }
                    else
                    {
                        message = "Connection to the server is working";
                    }

                    // The popup is shown for 3000 ms.
                    popupNotifier.Show(message, 3000);
                }
            }

            this.firstTimeStatusChanged = false;

            // Pending offline edits are pushed only after the popup logic, on every transition to
            // Online, including the first.
            if (e.ServerStatus == ServerStatuses.Online)
            {
                this.MergeOfflineFiles();
            }
        }
    }
}
