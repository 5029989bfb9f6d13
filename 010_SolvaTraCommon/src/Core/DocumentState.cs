using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.AddinCommon.DocumentHandler;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Events;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Core
{
    /// <summary>
    /// Lets a handler stop the update monitor of a document before it starts.
    /// </summary>
    public class BeforeMonitorEventArgs : EventArgs
    {
        public bool CancelMonitor { get; set; }
    }

    /// <summary>
    /// The add-in's state of one open document: the online file it stands for (none for a local
    /// document), the newer server version when there is one, and the monitor that looks for it.
    /// </summary>
    public class DocumentState
    {
        /// <summary>
        /// How often the server is asked whether an online document changed.
        /// </summary>
        private static readonly TimeSpan UpdateCheckInterval = TimeSpan.FromMinutes(1);
        private const string UpdateMonitorName = "DocumentUpdateCheck";

        private static readonly List<DocumentState> States = new List<DocumentState>();

        public static event Action<DocumentState> OnDocumentSavedToDifferentLocation;
        public static event Action<DocumentState, BeforeMonitorEventArgs> OnDocumentBeforeMonitor;
        public static event Action<DocumentState> OnOnlineDocumentAdded;
        public static event Action<DocumentState, bool> OnDocumentDetached;
        public static event Action<DocumentState, bool> OnDocumentUpdated;
        public static event Action OnFocusGained;
        public static event Action OnOfficeShutdown;
        public static event EventHandler<BeforeDocumentAttachedViaMetadataEventArgs> OnBeforeDocumentAttachedViaMetadata;
        public static event EventHandler<ChangeDashboardVisibilityEventArgs> OnChangeDashboardVisibility;

        private DocumentState(IDocumentHandler documentHandler)
        {
            DocumentHandler = documentHandler;
            DocumentMonitor = new FileMonitor(this);
            IsDashboardShown = true;
        }

        public IDocumentHandler DocumentHandler { get; private set; }
        public SolvaTraFileMetadata FileMetadata { get; private set; }

        /// <summary>
        /// The newer server version found by the monitor; null while the document is up to date.
        /// </summary>
        public SolvaTraFileMetadata NewMetadata { get; set; }
        public string CurrentUpdateToken { get; private set; }
        public FileMonitor DocumentMonitor { get; private set; }
        public MergeCapabilities MergeCapabilities { get; set; }
        public bool IsMonitorPaused { get; set; }
        public bool IsMerged { get; set; }
        public bool IsPastVersionDocument { get; set; }
        public bool IsDashboardShown { get; private set; }

        public bool IsLocal
        {
            get { return FileMetadata == null; }
        }

        #region Registry

        /// <summary>
        /// Builds the state of a document just opened; a side metadata file beside it makes it an
        /// online document.
        /// </summary>
        public static DocumentState Open(IDocumentHandler documentHandler)
        {
            Utilities.ArgChecker.AssertArgNotNull(documentHandler, "documentHandler");
            DocumentState state = Get(documentHandler);
            if (state != null)
            {
                return state;
            }

            state = new DocumentState(documentHandler);
            lock (States)
            {
                States.Add(state);
            }

            SolvaTraFileMetadata metadata = ReadSideMetadata(documentHandler.DocumentPath);
            if (metadata != null)
            {
                state.SetOnline(metadata);
            }

            return state;
        }

        public static DocumentState Get(IDocumentHandler documentHandler)
        {
            if (documentHandler == null)
            {
                return null;
            }

            lock (States)
            {
                return States.FirstOrDefault(s => s.IsSameDocument(documentHandler));
            }
        }

        public static DocumentState GetByDocumentObject(object document)
        {
            if (document == null)
            {
                return null;
            }

            lock (States)
            {
                return States.FirstOrDefault(s => Equals(s.DocumentHandler.Document, document));
            }
        }

        /// <summary>
        /// The open document of this online file (same id in the same provider), or null.
        /// </summary>
        public static DocumentState GetByMetadata(SolvaTraFileMetadata metadata)
        {
            if (metadata == null)
            {
                return null;
            }

            lock (States)
            {
                return States.FirstOrDefault(s => s.FileMetadata != null && s.FileMetadata.UniqueId == metadata.UniqueId
                    && SameProvider(s.FileMetadata.Provider, metadata.Provider));
            }
        }

        public static IEnumerable<DocumentState> GetAll()
        {
            lock (States)
            {
                return States.ToArray();
            }
        }

        /// <summary>
        /// Tells the states that a document window got the focus.
        /// </summary>
        public static void FocusGained()
        {
            Action handler = OnFocusGained;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Office is closing: stops every monitor and drops every state.
        /// </summary>
        public static void OfficeShutdown()
        {
            Action handler = OnOfficeShutdown;
            if (handler != null)
            {
                handler();
            }

            foreach (DocumentState state in GetAll())
            {
                state.Close();
            }
        }

        #endregion

        public bool IsSameDocument(IDocumentHandler documentHandler)
        {
            if (documentHandler == null)
            {
                return false;
            }

            if (ReferenceEquals(documentHandler, DocumentHandler) || Equals(documentHandler.Document, DocumentHandler.Document))
            {
                return true;
            }

            return !string.IsNullOrEmpty(documentHandler.DocumentPath)
                && string.Equals(documentHandler.DocumentPath, DocumentHandler.DocumentPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Makes a local document the copy of the given online file (after it was saved online).
        /// Returns false when a handler cancelled it.
        /// </summary>
        public bool AttachMetadata(SolvaTraFileMetadata metadata)
        {
            Utilities.ArgChecker.AssertArgNotNull(metadata, "metadata");
            var args = new BeforeDocumentAttachedViaMetadataEventArgs(this, metadata);
            EventHandler<BeforeDocumentAttachedViaMetadataEventArgs> handler = OnBeforeDocumentAttachedViaMetadata;
            if (handler != null)
            {
                handler(this, args);
            }

            if (args.Cancel)
            {
                return false;
            }

            WriteSideMetadata(metadata);
            SetOnline(metadata);
            return true;
        }

        /// <summary>
        /// The document was saved under another path: it is no longer the copy of its online file.
        /// </summary>
        public void SavedToDifferentLocation()
        {
            Action<DocumentState> handler = OnDocumentSavedToDifferentLocation;
            if (handler != null)
            {
                handler(this);
            }

            Detach(false);
        }

        /// <summary>
        /// The document is closed: its state is dropped.
        /// </summary>
        public void Close()
        {
            lock (States)
            {
                States.Remove(this);
            }

            Detach(true);
        }

        /// <summary>
        /// Pauses the update monitor while the document itself is uploaded.
        /// </summary>
        public void StartFileUpdate()
        {
            IsMonitorPaused = true;
        }

        public void StopFileUpdate()
        {
            IsMonitorPaused = false;
        }

        /// <summary>
        /// The document now matches this server version (after an upload or a merge).
        /// </summary>
        public void DocumentMetadataUpdated(SolvaTraFileMetadata metadata)
        {
            Utilities.ArgChecker.AssertArgNotNull(metadata, "metadata");
            FileMetadata = metadata;
            CurrentUpdateToken = metadata.UpdateToken;
            NewMetadata = null;
            WriteSideMetadata(metadata);
            RaiseUpdated(false);
        }

        /// <summary>
        /// Shows or hides the dashboard of this document; false when a handler refused it.
        /// </summary>
        public bool ChangeDashboardVisibility(bool show, bool automatic)
        {
            var args = new ChangeDashboardVisibilityEventArgs(this, show, automatic);
            EventHandler<ChangeDashboardVisibilityEventArgs> handler = OnChangeDashboardVisibility;
            if (handler != null)
            {
                handler(this, args);
            }

            if (args.Cancel)
            {
                return false;
            }

            IsDashboardShown = show;
            return true;
        }

        private void SetOnline(SolvaTraFileMetadata metadata)
        {
            FileMetadata = metadata;
            CurrentUpdateToken = metadata.UpdateToken;
            NewMetadata = null;
            Action<DocumentState> added = OnOnlineDocumentAdded;
            if (added != null)
            {
                added(this);
            }

            var args = new BeforeMonitorEventArgs();
            Action<DocumentState, BeforeMonitorEventArgs> beforeMonitor = OnDocumentBeforeMonitor;
            if (beforeMonitor != null)
            {
                beforeMonitor(this, args);
            }

            if (!args.CancelMonitor)
            {
                DocumentMonitor.RegisterMonitor(UpdateMonitorName, UpdateCheckInterval, CheckForUpdate, false);
            }
        }

        private void Detach(bool closing)
        {
            DocumentMonitor.Stop();
            bool wasOnline = !IsLocal;
            // Raised while FileMetadata still names the file, so handlers (e.g. the VelnoDor lock
            // manager) can tell which file was detached and release it.
            Action<DocumentState, bool> handler = OnDocumentDetached;
            if (wasOnline && handler != null)
            {
                handler(this, closing);
            }
            FileMetadata = null;
            NewMetadata = null;
            CurrentUpdateToken = null;
        }

        /// <summary>
        /// Monitor job: asks the provider for a version newer than the document's token.
        /// </summary>
        private static bool CheckForUpdate(DocumentState state)
        {
            SolvaTraFileMetadata metadata = state.FileMetadata;
            if (metadata == null || metadata.Provider == null)
            {
                return false;
            }

            SolvaTraFileMetadata newer = metadata.Provider.GetFileUpdate(metadata, state.CurrentUpdateToken);
            if (newer == null || (state.NewMetadata != null && state.NewMetadata.UpdateToken == newer.UpdateToken))
            {
                return false;
            }

            state.NewMetadata = newer;
            state.RaiseUpdated(true);
            return true;
        }

        private void RaiseUpdated(bool newVersionAvailable)
        {
            Action<DocumentState, bool> handler = OnDocumentUpdated;
            if (handler != null)
            {
                handler(this, newVersionAvailable);
            }
        }

        private void WriteSideMetadata(SolvaTraFileMetadata metadata)
        {
            string path = DocumentHandler.DocumentPath;
            if (!string.IsNullOrEmpty(path) && metadata.Provider != null)
            {
                DocumentPropertiesFileHandler.SetPropertiesByFile(path, metadata);
            }
        }

        /// <summary>
        /// The online file named in the side metadata file, bound to its registered provider;
        /// null for a local document or when the provider is not registered.
        /// </summary>
        private static SolvaTraFileMetadata ReadSideMetadata(string documentPath)
        {
            if (string.IsNullOrEmpty(documentPath))
            {
                return null;
            }

            Dictionary<string, string> properties = DocumentPropertiesFileHandler.GetPropertiesByFile(documentPath);
            string providerName, fileId, token, providerData;
            if (properties == null
                || !properties.TryGetValue(SolvaTraProperties.DocumentProvider.ToString(), out providerName)
                || !properties.TryGetValue(SolvaTraProperties.DocumentId.ToString(), out fileId))
            {
                return null;
            }

            properties.TryGetValue(SolvaTraProperties.DocumentUpdateToken.ToString(), out token);
            properties.TryGetValue(SolvaTraProperties.DocumentProviderData.ToString(), out providerData);
            ISolvaTraServiceProvider[] providers = ServiceProviderFactory.GetAllProviderInstances(providerName);
            ISolvaTraServiceProvider provider = providers.FirstOrDefault(p => p.GetInitializationData() == providerData)
                ?? providers.FirstOrDefault();
            if (provider == null)
            {
                LoggerManager.Logger.Warn("No provider {0} is registered for document {1}", providerName, documentPath);
                return null;
            }

            // The document keeps the token of the version it was taken from, whatever the server
            // now holds, so the monitor can tell a newer version.
            SolvaTraFileMetadata metadata = provider.OfflineObjectsFactory != null
                ? provider.OfflineObjectsFactory.CreateFileMetadata(provider) : new SolvaTraFileMetadata(provider);
            metadata.UniqueId = fileId;
            metadata.UpdateToken = token;
            metadata.Name = System.IO.Path.GetFileName(documentPath);
            metadata.OfflineUri = documentPath;
            metadata.FileType = SolvaTra.Common.Utilities.SolvaTraObjectHelper.GetTypeFromExtension(documentPath);
            // The date the provider compares for conflicts, the file's folder and the provider's
            // own attributes (such as a VelnoDor file's space id) come back as they were written.
            string modified, parentId;
            if (properties.TryGetValue(SolvaTraProperties.DocumentLastModified.ToString(), out modified))
            {
                metadata.LastModified = DateTime.Parse(modified, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            properties.TryGetValue(SolvaTraProperties.DocumentParentId.ToString(), out parentId);
            metadata.ParentId = parentId;
            string prefix = SolvaTraProperties.DocumentAttribute.ToString();
            foreach (KeyValuePair<string, string> property in properties.Where(p => p.Key.StartsWith(prefix, StringComparison.Ordinal) && p.Key.Length > prefix.Length))
            {
                metadata.Attributes[property.Key.Substring(prefix.Length)] = property.Value;
            }
            return metadata;
        }

        private static bool SameProvider(ISolvaTraServiceProvider a, ISolvaTraServiceProvider b)
        {
            return ReferenceEquals(a, b) || (a != null && b != null && a.UniqueId == b.UniqueId);
        }
    }
}
