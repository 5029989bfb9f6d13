/*
 * Keeps a shared lock on a document held by a VelnoDor service provider and tracks which users are
 * editing it. Each instance belongs to one DocumentState: the constructor stores the starting
 * editors and adds the instance to a static set. Start registers two periodic monitors on the
 * document, one renewing the lock and one comparing the stored editors with the ids the provider
 * reports, raising events when they differ. Stop releases the lock and removes both monitors.
 * Dispose stops the instance and clears its document. Detaching the matching document disposes its
 * manager, and an Office shutdown disposes every manager in the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Log;
using SolvaTra.Common.Core;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Extensions;
using Solvatra.Providers;
using Solvatra.Providers.ServiceProviders.VelnoDor;

namespace Solvatra.Providers.ServiceProviders.VelnoDor
{
    public class VelnoDorLockManager : IDisposable
    {
        #region Fields

        private const string LockFileIdentifier = "LockFile";
        private const string CheckEditorsIdentifier = "CheckEditors";
        /// <summary>
        /// Every constructed manager is added here so OnOfficeShutDown can reach it; all access
        /// locks on the set itself.
        /// </summary>
        private static readonly HashSet<VelnoDorLockManager> _lockManagers = new HashSet<VelnoDorLockManager>();
             
        /// <summary>
        /// Last known editors, replaced as a whole by CheckEditorsChanges when the provider's list
        /// differs.
        /// </summary>
        private SolvaTraContact[] _editors;

        #endregion

        #region Events & Methods

        public event Action<SolvaTraFileMetadata, SolvaTraContact[]> OnEditorsChanged;
        public event Action<SolvaTraFileMetadata, SolvaTraContact> OnEditorAdded;
        public event Action<SolvaTraFileMetadata, SolvaTraContact> OnEditorRemoved;

        #endregion

        #region Properties

        public DocumentState DocumentState
        {
            get;
            private set;
        }

        /// <summary>
        /// Derived from DocumentState on each read, so it becomes null once Dispose clears
        /// DocumentState, or when the provider is not a VelnoDorServiceProvider.
        /// </summary>
        private VelnoDorServiceProvider serviceProvider
        {
            get
            {
                if (DocumentState == null || DocumentState.FileMetadata == null || DocumentState.FileMetadata.Provider == null)
                    return null;

                return DocumentState.FileMetadata.Provider as VelnoDorServiceProvider;
            }
        }

        public TimeSpan CheckEditorsInterval
        {
            get;
            set;
        }

        public TimeSpan LockFileInterval
        {
            get;
            set;
        }

        #endregion

        #region Static Operations

        /// <summary>
        /// Runs once per type, so a single shutdown subscription serves all instances.
        /// </summary>
        static VelnoDorLockManager()
        {
            DocumentState.OnOfficeShutdown += OnOfficeShutDown;
        }

        /// <summary>
        /// Passes the lock duration to AddSharedLock in whole seconds, so a LockDuration of 90.5 s
        /// requests 90 s. The value 5 is handed to RetryHandler as the retry count. A failure left
        /// after retrying is logged and not rethrown.
        /// </summary>
        public static void LockFile(VelnoDorServiceProvider serviceProvider, SolvaTraFileMetadata fileMetadata)
        {

            try
            {
                RetryHandler.RetryAction(() => serviceProvider.AddSharedLock(fileMetadata, Convert.ToInt32(Settings.LockDuration.TotalSeconds)), 5);
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Warn(@"Failed to successfully retry :
Retries: {0}
{1}", 5, ex);
            }
        }

        #endregion

        #region Constructors

        public VelnoDorLockManager(DocumentState docState, SolvaTraContact[] editors)
        {
            ArgChecker.AssertArgNotNull(docState, @"docState");
            ArgChecker.AssertArgNotNull(editors, @"editor");

            LoggerManager.Logger.Info(@"Initializing lock manager ..");

            DocumentState = docState;
            _editors = editors;
            CheckEditorsInterval = Settings.CheckEditorsInterval;
            // A LockDuration of 120 s gives a 60 s renewal interval.
            LockFileInterval = TimeSpan.FromTicks(Settings.LockDuration.Ticks / 2);

            // Lets the manager dispose itself when its document is detached.
            DocumentState.OnDocumentDetached += OnDocumentDetachedHandler;

            lock (_lockManagers)
            {
                _lockManagers.Add(this);
            }
        }

        #endregion

        #region Operations

        public void Start()
        {
            LoggerManager.Logger.Info(@"Monitoring document editors ..");
            LoggerManager.Logger.Debug(@"Default check editors interval: {0} seconds", CheckEditorsInterval);
            LoggerManager.Logger.Debug(@"Default lock file interval: {0} seconds", LockFileInterval);

            // The lock monitor is registered with true and the editors monitor with false; the
            // lock is renewed at half its duration, so it is refreshed before it expires.
            DocumentState.DocumentMonitor.RegisterMonitor(LockFileIdentifier, LockFileInterval, OnLockFileMonitor, true);
            DocumentState.DocumentMonitor.RegisterMonitor(CheckEditorsIdentifier, CheckEditorsInterval, OnCheckEditorsChangeMonitor, false);
        }

        public void Stop()
        {
            try
            {
                // A failed release is only logged, so the monitors below are still removed.
                serviceProvider.ReleaseSharedLock(DocumentState.FileMetadata);
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Warn("Failed to release shared lock.", ex);
            }

            DocumentState.DocumentMonitor.RemoveMonitor(LockFileIdentifier);
            DocumentState.DocumentMonitor.RemoveMonitor(CheckEditorsIdentifier);
        }

        /// <summary>
        /// With removeFromMemory false the instance stays in _lockManagers. OnOfficeShutDown uses
        /// this because it is enumerating the set, and removing an item during a foreach over a
        /// HashSet throws; it clears the set afterwards instead.
        /// </summary>
        public void Dispose(bool removeFromMemory)
        {
            try
            {
                Stop();
                if (removeFromMemory)
                {
                    lock (_lockManagers)
                    {
                        _lockManagers.Remove(this);
                    }
                }
                // After this, serviceProvider returns null.
                DocumentState = null;
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Warn("Failed to dispose lock manager object.", ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Compares the stored editors with the ids from GetEditorIds. For example, with stored
        /// editors A and B and returned ids B and C, A is removed and B is kept. C is new, so its
        /// details are fetched with GetUserDetails and it is appended to the kept editors. The new
        /// editor array becomes [B, C]. The events then fire in this order: OnEditorsChanged with
        /// [B, C], OnEditorAdded for C, and OnEditorRemoved for A.
        /// </summary>
        private void CheckEditorsChanges()
        {
            try
            {
                lock (_editors) // Allow only one thread in at a time.
                {
                    var result = false;
                    var remainEditors = new List<SolvaTraContact>();
                    var addedEditors = new List<SolvaTraContact>();
                    var removedEditors = new List<SolvaTraContact>();
                    var newContactIds = serviceProvider.GetEditorIds(DocumentState.FileMetadata);

                    foreach (var editor in _editors)
                    {
                        if (!newContactIds.Contains(editor.Id))
                        {
                            result = true;
                            removedEditors.Add(editor);
                        }
                        else
                        {
                            remainEditors.Add(editor);
                        }
                    }

                    foreach (var editorId in newContactIds)
                    {
                        if (!_editors.Any(editor => editor.Id == editorId))
                        {
                            result = true;
                            var newEditor = serviceProvider.GetUserDetails(editorId);
                            addedEditors.Add(newEditor);
                            remainEditors.Add(newEditor);
                        }
                    }

                    // _editors is updated even while the monitor is paused, but the events are
                    // suppressed. Changes made during a pause are therefore absorbed into the
                    // snapshot and are not reported later.
                    if (result)
                    {
                        _editors = remainEditors.ToArray();

                        var isPauseMonitor = DocumentState.IsMonitorPaused;

                        if (OnEditorsChanged != null && !isPauseMonitor)
                            OnEditorsChanged(DocumentState.FileMetadata, _editors);

                        foreach (var addedEditor in addedEditors)
                        {
                            if (OnEditorAdded != null && !isPauseMonitor)
                                OnEditorAdded(DocumentState.FileMetadata, addedEditor);
                        }

                        foreach (var removedEditor in removedEditors)
                        {
                            if (OnEditorRemoved != null && !isPauseMonitor)
                                OnEditorRemoved(DocumentState.FileMetadata, removedEditor);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Warn("Failed to check editors changed.", ex);
            }
        }

        /// <summary>
        /// Disposes each manager without removing it, then empties the set in one step while still
        /// holding the lock.
        /// </summary>
        static void OnOfficeShutDown()
        {
            lock (_lockManagers)
            {
                foreach (var manager in _lockManagers)
                {
                    manager.Dispose(false);
                }
                _lockManagers.Clear();
            }
        }

        #endregion

        #region Event Handlers


        private void OnDocumentDetachedHandler(DocumentState doc, bool closing)
        {
            // Disposes only when the detached document has the same unique id and provider name as
            // this manager's document. Null checks on both documents and their metadata come
            // first.
            if (
                DocumentState != null &&
                DocumentState.FileMetadata != null &&
                doc != null &&
                doc.FileMetadata != null &&
                doc.FileMetadata.UniqueId == DocumentState.FileMetadata.UniqueId &&
                doc.FileMetadata.Provider.ProviderName == DocumentState.FileMetadata.Provider.ProviderName
            )
            {
                Dispose();
            }
        }

        /// <summary>
        /// Does nothing when the document has no metadata. It returns true in every case.
        /// </summary>
        private bool OnLockFileMonitor(DocumentState doc)
        {
            if (doc.FileMetadata != null)
            {
                LockFile(serviceProvider, doc.FileMetadata);
            }
            return true;
        }

        /// <summary>
        /// Like OnLockFileMonitor, it skips documents without metadata and returns true in every
        /// case.
        /// </summary>
        private bool OnCheckEditorsChangeMonitor(DocumentState doc)
        {
            if (doc.FileMetadata != null)
            {
                CheckEditorsChanges();
            }
            return true;
        }

        #endregion
    }
}
