/*
 * Adds to the add-in module the checks and event handlers that connect document state to the
 * ribbon. ValidateDocumentState and ValidateNewMetadata gate actions and show a message box when a
 * check fails. The document-state, merge and metadata handlers first compare the event's document
 * with the active one, and only on a match do they refresh or clear controls. Workbook and
 * presentation change events are sent to the UI thread through delegates, and two small holder
 * classes carry their arguments. The remaining helpers run the search dialog, save the active
 * Office document and forward account changes to serviceCore.
 */
#region

using System;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;
using AddinExpress.MSO;
using MergeCore;
using SolvaTra.AddinCommon.DocumentHandler;
using static SolvaTra.AddinCommon.OfficeDocumentHelper;
using SolvaTra.AddinCommon.Telemetry;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Telemetry;
using SolvaTra.Common.Utilities;
using IxriVia.Search;
using IxriVia.TaskPanes.PPT;
using StringResources;

#endregion

namespace IxriVia
{
    /// <summary>
    /// class that implements the ADX add-in module
    /// </summary>
    public partial class IxriViaModule : ADXAddinModule, IOfficeAddIn
    {
        #region IOfficeAddIn Members

        string IOfficeAddIn.AddinName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.AddinName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.AddinName = value; }
        }

        #endregion

        /// <summary>
        /// Custom message id that HandlePresentationSaveMessage compares against e.Message to
        /// trigger SavePendingDocument.
        /// </summary>
        private enum AdxCustomMessages : int
        {
            PresentationSavex = 15485
        };

        /// <summary>
        /// Captures the image lists and both keys so ApplyDashboardImage can be passed around as a
        /// parameterless-style callback: toggle true sets imageKey, false falls back to
        /// defaultImageKey.
        /// </summary>
        private sealed class ClickedImageBinder
        {

            public IxriViaModule ownerModule;

            public System.Windows.Forms.ImageList imageList32;

            public System.Windows.Forms.ImageList imageList16;

            public string imageKey;

            public string defaultImageKey;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ApplyDashboardImage(bool toggle)
            {
                if (toggle)
                    ownerModule.SetDashboardImage(imageList32, imageList16, imageKey);
                else
                    ownerModule.SetDashboardImage(imageList32, imageList16, defaultImageKey);
            }
        }

        /// <summary>
        /// Carries the merge session into ApplyConflicts so it can run later on the UI thread; a
        /// non-null session passes true to OnExcelMergePaneVisibilityChanged, a null one passes
        /// false.
        /// </summary>
        private sealed class ConflictsHandler
        {

            public MergeSession conflicts;

            public IxriViaModule ownerModule;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ApplyConflicts()
            {
                ownerModule.OnExcelMergePaneVisibilityChanged(conflicts != null);
            }
        }

        #region Private instance fields

        /// <summary>
        /// Runs up to three checks in order and stops at the first that fails: null or local state,
        /// then past version only when allowPastVersions is false, then server offline only when
        /// checkServerStatus is true. The first two log with a stack trace and show a message
        /// unless silently is set. For example, a past-version document with the defaults passes,
        /// because allowPastVersions is true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateDocumentState(DocumentState docState, bool allowPastVersions = true, bool checkServerStatus = false, bool silently = false)
        {
            if (docState == null || docState.IsLocal)
            {
                LoggerManager.Logger.Info(ResourceStrings.ucqPVPIPs(47492), new StackTrace());

                if (!silently)
                {
                    MessageBoxHandler.ShowInfo(resourceProvider.GetStringResource(ResourceStrings.ucqPVPIPs(47648)));
                }
                return false;
            }

            if (!allowPastVersions && docState.IsPastVersionDocument)
            {
                LoggerManager.Logger.Info(ResourceStrings.ucqPVPIPs(47798), new StackTrace());

                if (!silently)
                {
                    MessageBoxHandler.ShowInfo(resourceProvider.GetStringResource(ResourceStrings.ucqPVPIPs(47966)));
                }
                return false;
            }

            // The && short-circuits, so CheckServerOffline is called only when a server check was
            // requested; silently is passed through to it.
            if (checkServerStatus && CheckServerOffline(silently))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike ValidateDocumentState this has no silent mode: a null state or missing
        /// NewMetadata always shows a message before returning false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateNewMetadata(DocumentState state)
        {
            if (state != null && state.NewMetadata != null)
            {
                return true;
            }
            MessageBoxHandler.ShowInfo(resourceProvider.GetStringResource(ResourceStrings.ucqPVPIPs(48112)));
            return false;
        }

        /// <summary>
        /// Returns without action when the EULA check fails, when no document is active, or when
        /// ValidateDocument rejects it; only then does serviceCore check the active document for
        /// updates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckForFileUpdates()
        {
            LoggerManager.Logger.Debug(ResourceStrings.ucqPVPIPs(48234), new object[0]);

            if (!CheckEulaAccepted())
            {
                return;
            }

            var activeDocument = GetActiveDocument();
            if (activeDocument != null)
            {
                if (!ValidateDocument(activeDocument, false, true))
                {
                    return;
                }

                serviceCore.CheckFileUpdates(activeDocument, true);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only the PresentationSavex id triggers SavePendingDocument; any other message id falls
        /// through the switch and is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandlePresentationSaveMessage(object sender, ADXSendMessageEventArgs e)
        {
            switch (e.Message)
            {
                case (int)AdxCustomMessages.PresentationSavex:
                    SavePendingDocument();
                    break;
            }
        }

        /// <summary>
        /// Opens the search dialog modally, counts an opened action and, when a source was picked
        /// and Paste is set, counts a pasted action and pastes. The fromShortcut flag selects which
        /// telemetry actions are recorded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowSearchForm(bool fromShortcut)
        {
            if (!CheckEulaAccepted())
            {
                return;
            }

            try
            {
                searchForm = new SearchForm(comboText, fromShortcut);
                if (fromShortcut)
                {
                    TelemetryManager.CountAction(new TelemetryAction(TelemetryActionEnum.SearchOpenedFromShortcut));
                }
                else
                {
                    TelemetryManager.CountAction(new TelemetryAction(TelemetryActionEnum.SearchOpened));
                }
                // The clipboard is backed up before the dialog runs, ahead of any paste the dialog
                // may lead to.
                ClipboardHelper.BackupClipboard();
                searchForm.ShowDialog();
                // A null Source means nothing was chosen, so the method leaves before the source
                // URL is read and no paste is counted.
                if (searchForm.Source == null)
                {
                    return;
                }
                sourceUrl = searchForm.GetSourceUrl();
                // The EULA form is shown for every chosen source, whether or not it will be
                // pasted; its last argument is the inverse of Paste.
                SearchEulaForm form = new SearchEulaForm(ConfigManager.GlobalConfiguration.ProductDisplayName, sourceUrl, !searchForm.Paste);
                form.ShowDialog();
                if (!searchForm.Paste)
                {
                    return;
                }
                if (fromShortcut)
                {
                    TelemetryManager.CountAction(new TelemetryAction(TelemetryActionEnum.SearchPastedFromShortcut));
                }
                else
                {
                    TelemetryManager.CountAction(new TelemetryAction(TelemetryActionEnum.SearchPasted));
                }
                ExecutePasteCommand();
            }
            catch (Exception ex)
            {
                // Any exception in the flow is logged and swallowed, so a failing search never
                // propagates to the caller.
                LoggerManager.Logger.Error(ResourceStrings.ucqPVPIPs(48328), new object[] { ex });
            }
        }

        /// <summary>
        /// Recognises one property name only: for that name it reads a property through reflection
        /// and returns true when the value is non-null. Every other name, and any exception, which
        /// is logged, gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasNonNullProperty(object target, string name)
        {
            if (name == ResourceStrings.ucqPVPIPs(48472))
            {
                try
                {
                    object value = ReflectionUtilities.GetPropertyValue(target, ResourceStrings.ucqPVPIPs(48484));
                    if (value != null)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Error(string.Format(ResourceStrings.ucqPVPIPs(48538), ex), new object[0]);
                }
            }
            return false;
        }

        /// <summary>
        /// Refreshes controls from the active document's state; with no active document or no
        /// handler for it, the controls are left as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshDocumentState()
        {
            var activeDocument = GetActiveDocument();
            if (activeDocument != null)
            {
                IDocumentHandler handler = DocumentHandlerCommon.GetDocumentHandler(activeDocument);
                if (handler != null)
                {
                    DocumentState state = DocumentState.Get(handler);
                    UpdateControlsState(state);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SignalCompletion()
        {
            StartupGate.Set();
        }

        /// <summary>
        /// Applies the new merge capabilities only when the event concerns the active document, so
        /// a merge in a background document does not change the ribbon.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDocumentMerge(DocumentState state, SolvaTraFileMetadata metadata, MergeCapabilities capabilities)
        {
            var activeDocument = GetActiveDocument();
            if (DocumentHandlerCommon.AreSameDocuments(state, activeDocument))
            {
                ApplyMergeCapabilities(capabilities);
            }
        }

        /// <summary>
        /// A metadata change on the active document clears the merge capabilities by passing null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDocumentMetadataChanged(DocumentState state, SolvaTraFileMetadata metadata)
        {
            var activeDocument = GetActiveDocument();
            if (DocumentHandlerCommon.AreSameDocuments(state, activeDocument))
            {
                ApplyMergeCapabilities(null);
            }
        }

        /// <summary>
        /// Shares its body with UpdateDocumentState: the controls are refreshed only when the state
        /// belongs to the active document's handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSameDocumentState(DocumentState state)
        {
            var activeDocument = GetActiveDocument();
            if (activeDocument != null)
            {
                IDocumentHandler handler = DocumentHandlerCommon.GetDocumentHandler(activeDocument);
                if (state.IsSameDocument(handler))
                {
                    UpdateControlsState(state);
                }
            }
        }

        /// <summary>
        /// Clears the controls by passing null instead of the state, again only when the state
        /// matches the active document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetDocumentState(DocumentState state, bool flag)
        {
            var activeDocument = GetActiveDocument();
            if (activeDocument != null)
            {
                IDocumentHandler handler = DocumentHandlerCommon.GetDocumentHandler(activeDocument);
                if (state.IsSameDocument(handler))
                {
                    UpdateControlsState(null);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateDocumentState(DocumentState state, bool flag)
        {
            var activeDocument = GetActiveDocument();
            if (activeDocument != null)
            {
                IDocumentHandler handler = DocumentHandlerCommon.GetDocumentHandler(activeDocument);
                if (state.IsSameDocument(handler))
                {
                    UpdateControlsState(state);
                }
            }
        }

        /// <summary>
        /// Matches by FullName, so only a change to the active presentation's file acts; the work
        /// is sent to the UI thread through RunInUIThread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPresentationChanged(PowerPoint.Presentation presentation, PowerPointConflictsTaskPane.Conflict[] conflicts)
        {
            var activeDocument = GetActiveDocument();
            var activePresentation = activeDocument as PowerPoint.Presentation;
            if (activePresentation != null)
            {
                if (activePresentation.FullName == presentation.FullName)
                {
                    UIThreadHelper.RunInUIThread(new Action(SaveCurrentPresentation));
                }
            }
        }

        /// <summary>
        /// The holder is filled before the FullName comparison; ApplyConflicts runs on the UI
        /// thread only when the event's workbook is the active one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWorkbookChanged(Excel.Workbook workbook, MergeSession session)
        {
            var handler = new ConflictsHandler();
            handler.conflicts = session;
            handler.ownerModule = this;
            var activeWorkbook = GetActiveDocument() as Excel.Workbook;
            if (activeWorkbook != null && activeWorkbook.FullName == workbook.FullName)
            {
                UIThreadHelper.RunInUIThread(new Action(handler.ApplyConflicts));
            }
        }

        /// <summary>
        /// Does not save anything itself: it only passes true to OnPowerPointPaneVisibilityChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveCurrentPresentation()
        {
            OnPowerPointPaneVisibilityChanged(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveActiveWordDocument()
        {
            WordApp.ActiveDocument.Save();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveActiveExcelWorkbook()
        {
            // The ExcelUIHelper scope is disposed when the using block exits, even if Save throws.
            using (new ExcelUIHelper())
            {
                ExcelApp.ActiveWorkbook.Save();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveAccountSettings(AccountSettings settings)
        {
            serviceCore.RemoveAccount(settings);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddAccountSettings(AccountSettings settings, NetworkCredential credential)
        {
            serviceCore.AddAccount(settings, credential);
        }

        /// <summary>
        /// The provider instance is removed first, so the account is then added through serviceCore
        /// without that instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveProviderAndAddAccount(ISolvaTraServiceProvider provider, AccountSettings settings, NetworkCredential credential)
        {
            ServiceProviderFactory.RemoveProviderInstance(provider);
            serviceCore.AddAccount(settings, credential);
        }

        #endregion

        /// <summary>
        /// The static constructor creates syncLock once for the type, before any static or instance
        /// member is used.
        /// </summary>
        static IxriViaModule()
        {
            syncLock = new object();
        }
    }
}
