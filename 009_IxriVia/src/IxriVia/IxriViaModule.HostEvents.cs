/*
 * Routes Office host events to the add-in's document service: saves, closes, document open and
 * activation, protected-view edits and closes, color-scheme changes, shutdown, and ribbon button
 * and menu clicks. The save flow depends on the shared SaveRequested flag. MarkSaveRequested,
 * OnRibbonSaveRequested and ExecuteSaveCommand set it before the host raises its save or
 * before-action event, and OnHostBeforeSave and HandleHostBeforeAction reset it to false once they
 * have seen it. IsProcessing is held while an online save or close handling runs, so save and
 * action events raised during that work are skipped or cancelled. OfficeDocumentHelper's
 * IgnoreSave, IgnoreOpen and IgnoreClose flags let other code suppress that handling. A document
 * with a DocumentState that is not IsLocal goes to serviceCore for online saving instead of the
 * host's own save.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Office = Microsoft.Office.Core;
using AddinExpress.MSO;
using SolvaTra.AddinCommon.DocumentHandler;
using SolvaTra.Common.Config;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;
using SolvaTra.Resources;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;
using SolvaTra.AddinCommon;
using SolvaTra.Common.Core;

namespace IxriVia
{
    /// <summary>
    /// Class to define the Add-In
    /// </summary>
    public partial class IxriViaModule : ADXAddinModule, IOfficeAddIn
    {
        /// <summary>
        /// Before-save hook. Hidden documents and events without a host object are left to the
        /// host. A save the add-in did not request goes to OnOfficeSaveAsClicked when it is a Save
        /// As on an online document. A requested save of an online document is uploaded through
        /// serviceCore, and the host's own save is then cancelled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHostBeforeSave(object sender, ADXHostBeforeSaveEventArgs e)
        {
            LoggerManager.Logger.Debug("Starting AddinModule_OnHostBeforeSave");
            object hostObject = e.HostObject;
            if (hostObject == null)
            {
                return;
            }
            IDocumentHandler docHandler = DocumentHandlerCommon.GetDocumentHandler(hostObject);
            if (!docHandler.IsVisible)
            {
                return;
            }
            DocumentState state = DocumentState.Get(docHandler);
            // A document with no DocumentState counts as local, so documents the add-in does not
            // track are always saved by the host.
            bool isLocal = state == null || state.IsLocal;
            // Unrequested save: only a Save As UI on a non-local document, with IgnoreSave off, is
            // offered to OnOfficeSaveAsClicked, and a false result cancels it. Every other case,
            // including a true result, just logs and lets the host continue.
            if (!SaveRequested)
            {
                if (!isLocal && e.SaveAsUI && !OfficeDocumentHelper.IgnoreSave && !serviceCore.OnOfficeSaveAsClicked(state))
                {
                    e.Cancel = true;
                }
                else
                {
                    LoggerManager.Logger.Debug("Unhandled Save clicked");
                }
                return;
            }
            // Resets the flag, so a later host save that the add-in did not start takes the
            // unrequested branch above.
            SaveRequested = false;
            // While another upload runs, the save is cancelled unless IgnoreSave is set. When
            // nothing is running and this is a Save As on a writable document, Cancel ends up
            // false and the host shows its own dialog.
            if (IsProcessing || (e.SaveAsUI && !docHandler.IsReadOnly))
            {
                e.Cancel = IsProcessing && !OfficeDocumentHelper.IgnoreSave;
                LoggerManager.Logger.Debug("Document state._suppressSavingDocument: cancel=" + e.Cancel);
                return;
            }
            if (isLocal)
            {
                return; // Already a local file
            }
            try
            {
                // Set before the upload so that save events raised during SaveDocumentOnline hit
                // the IsProcessing check above and are cancelled.
                IsProcessing = true;
                // Returning here when no state is found by document object still runs the finally
                // block, but it skips the final cancel, so the host performs its own save.
                DocumentState documentState = DocumentState.GetByDocumentObject(hostObject);
                if (documentState == null)
                    return;

                LoggerManager.Logger.Debug("Checking document in");
                serviceCore.SaveDocumentOnline(hostObject, true, false, false, true);
                LoggerManager.Logger.Debug("SaveDocumentOnline completed");
            }
            catch (Exception ex)
            {
               // The inner exception's message is shown in preference to the outer one, formatted
               // as the error title, a newline and the message. Without an inner exception, only a
               // generic check-in-failed message is shown.
               if(ex.InnerException != null)
                {
                    LoggerManager.Logger.Error("Handling ex.InnerException", ex);
                    MessageBoxHandler.ShowError("Error: {0}{1}{2}",
                        resourceProvider.GetStringResource("error_title"), Environment.NewLine, ex.InnerException.Message);
                }
                else
                {
                    LoggerManager.Logger.Error("Handling ex", ex);
                    MessageBoxHandler.ShowError(resourceProvider.GetStringResource("BACKGROUND_DOCUMENT_CHECKIN_FAILED_TITLE"));
                }
               
            }
            finally
            {
                IsProcessing = false;
                LoggerManager.Logger.Debug("checkin done");
            }
            // Reached after a successful upload and after a handled failure alike, so in both
            // cases the host never writes the file itself.
            e.Cancel = true;
        }

        /// <summary>
        /// Cancels the host's close whenever HandleDocumentBeforeClose returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHostBeforeClose(object sender, ADXHostBeforeActionEventArgs e)
        {
            LoggerManager.Logger.Debug("Init Addin module_OnHostBeforeClose");
            e.Cancel = HandleDocumentBeforeClose(e.HostObject);
        }

        /// <summary>
        /// Returns true to cancel the close. It returns false, letting the close proceed, when
        /// IgnoreClose is set, the host object is null or the document is not visible. Otherwise
        /// the decision comes from serviceCore.DocumentBeforeClose.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HandleDocumentBeforeClose(object hostObject)
        {
            if (OfficeDocumentHelper.IgnoreClose)
            {
                return false;
            }
            object e = hostObject;
            if (e == null)
            {
                LoggerManager.Logger.Debug("Host object is null. Ignoring");
                return false;
            }
            IDocumentHandler docHandler = DocumentHandlerCommon.GetDocumentHandler(e);
            if (!docHandler.IsVisible)
            {
                return false; // Workbook is being opened. No open event expected yet
            }
            // Marks processing during close handling, so HandleHostBeforeAction returns early and
            // OnHostBeforeSave cancels saves that the close logic triggers. The finally block
            // clears the flag even when DocumentBeforeClose throws.
            IsProcessing = true;
            try
            {
                return serviceCore.DocumentBeforeClose(e);
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// Used to change the appearance of the sync bar according to office background color.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnOfficeColorSchemeChanged(object sender, OfficeColorScheme officeColorScheme)
        {
            CommonUtilities.OfficeTheme = OfficeColorScheme.ToString();
            LoggerManager.Logger.Debug("Addin module_OfficeColorSchemeChange: " + OfficeColorScheme);
            // The skin follows ThemeName only when the name does not contain "matte", compared in
            // lower case. For a matte theme the current skin is kept.
            if (-1 == CommonUtilities.ThemeName.ToLower().IndexOf("matte"))
            {
                LookAndFeelProvider.LookAndFeel.SkinName = CommonUtilities.ThemeName;
                LoggerManager.Logger.Debug("SolvaTra.Common.CommonUtilities.ThemeName: " +
                                           LookAndFeelProvider.LookAndFeel.SkinName);
            }
        }

        /// <summary>
        /// Before-action counterpart of OnHostBeforeSave. Unlike the save hook, it returns at once
        /// while IsProcessing is set and does not check visibility or Save As UI.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleHostBeforeAction(object sender, ADXHostBeforeActionEventArgs e)
        {
            LoggerManager.Logger.Debug("AddinModule_OnHostBeforeCheckMenu entry.");
            if (IsProcessing) // Sometimes event is generated twise so we skip if checkin is pending
            {
                return;
            }
            object hostObject = e.HostObject;
            if (hostObject == null)
            {
                return;
            }
            IDocumentHandler docHandler = DocumentHandlerCommon.GetDocumentHandler(hostObject);
            DocumentState state = DocumentState.Get(docHandler);
            bool isLocal = state == null || state.IsLocal;
            if (!SaveRequested)
            {
                // Unrequested action on a non-local document, with IgnoreSave off: a false result
                // from OnOfficeSaveAsClicked cancels it, and anything else is only logged.
                if (!isLocal && !OfficeDocumentHelper.IgnoreSave &&
                    (
                        !serviceCore.OnOfficeSaveAsClicked(state)
                    )
                )
                {
                    e.Cancel = true;
                }
                else
                {
                    LoggerManager.Logger.Debug("Unhandled Clicked");
                }
                return;
            }
            // The flag is reset here, before the local check, so a requested action on a local
            // document also resets it.
            SaveRequested = false;
            if (isLocal)
            {
                return;
            }
            // A read-only document, or a path CommonUtilities reports as not saveable, cancels the
            // host action. Execution still continues below and queues the document.
            if (docHandler.IsReadOnly || !CommonUtilities.IsPathSaveable(docHandler.DocumentPath))
            {
                LoggerManager.Logger.Info("Save cancalled for ReadonlyDocument Path");
                e.Cancel = true;
            }
            LoggerManager.Logger.Debug("Document checkin before save as.");
            // SavePendingDocument reads the document from PendingDocument. Message 15485 is sent
            // after it is stored.
            PendingDocument = hostObject;
            SendMessage(15485);
        }

        /// <summary>
        /// Uploads the document held in PendingDocument. It does nothing unless CheckEulaAccepted
        /// returns true, and skips a null document. IsProcessing is held during the upload and
        /// cleared in finally even if the upload throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SavePendingDocument()
        {
            LoggerManager.Logger.Debug("entry OnDocumentBeforeCheckin.");
            object hostObject = PendingDocument;
            
            if (!CheckEulaAccepted())
            {
                return;
            }
            IsProcessing = true;
            try
            {
                if (hostObject != null)
                {
                    serviceCore.SaveDocumentOnline(hostObject, true, false, false, true);
                }
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// PowerPoint close path. It uses the shared close logic, and when that cancels the close
        /// of a Presentation, the presentation is marked unsaved and an ESC keystroke is sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandlePresentationClose(object sender, object document)
        {
            if (OfficeDocumentHelper.IgnoreClose)
            {
                return;
            }

            bool cancel = HandleDocumentBeforeClose(document);
            if (cancel && document is PowerPoint.Presentation)
            {

                PowerPoint.Presentation presentation = (PowerPoint.Presentation)document;
                // Setting Saved to msoFalse marks the presentation as having unsaved changes after
                // the cancelled close.
                presentation.Saved = Office.MsoTriState.msoFalse;
                try
                {
                    // SendKeys.Send can throw, for example InvalidOperationException when the
                    // application does not handle Windows messages. The failure is only logged, so
                    // it never escapes the close handler.
                    SendKeys.Send("{ESC}");
                }
                catch(Exception ex)
                {
                    LoggerManager.Logger.Warn("Failed to Send Keys",ex);
                }
            }
        }

        /// <summary>
        /// Sets the flag that OnHostBeforeSave and HandleHostBeforeAction read and reset on the
        /// next host save or action event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MarkSaveRequested(object sender, ADXCancelEventArgs e)
        {
            SaveRequested = true;
        }

        /// <summary>
        /// Runs the host application's Save command for the active document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteSaveCommand(object sender)
        {
            Office.CommandBarControl documentDropdownMenu;
            Office.CommandBarControl newMyDocumentPage;
            Office.CommandBarControl excelMenu;

            // Set before any command runs, so the save event the command raises takes the
            // requested branch. A call refused by the IsCommandRunning guard still leaves the flag
            // set.
            SaveRequested = true;
            // IsCommandRunning stops overlapping calls. A second call while one is running only
            // logs a warning, and the finally block clears the flag after errors too.
            if (!IsCommandRunning)
            {
                IsCommandRunning = true;
                try
                {
                    #region Word
                    if (base.HostApplication is Word._Application)
                    {
                        // For Word reporting version "12.0" with an active document, the save runs
                        // through SaveActiveWordDocument on the UI thread. Otherwise the control
                        // with Id 3 is found recursively (last argument true) in the active menu
                        // bar and executed. If FindControl returns null, the resulting exception
                        // is reported by the generic catch below.
                        if (WordApp.Version == "12.0" && WordApp.ActiveDocument != null)
                        {
                            UIThreadHelper.RunInUIThreadRunner(new Action(SaveActiveWordDocument), false);
                        }
                        else
                        {
                            documentDropdownMenu =
                                WordApp.CommandBars.ActiveMenuBar.FindControl(Type.Missing, 3, Type.Missing, Type.Missing, true);
                            documentDropdownMenu.Execute();
                        }
                    }
                    #endregion

                    #region Excel
                    if (base.HostApplication is Excel._Application)
                    {
                        // Excel runs the same menu-bar control. An AccessViolationException from
                        // that call is logged and replaced by SaveActiveExcelWorkbook on the UI
                        // thread.
                        try
                        {
                            newMyDocumentPage =
                                ExcelApp.CommandBars.ActiveMenuBar.FindControl(Type.Missing, 3, Type.Missing, Type.Missing, true);
                            newMyDocumentPage.Execute();
                        }
                        catch(AccessViolationException accessViolation)
                        {
                            LoggerManager.Logger.Warn("Ignoring AccessViolationException", accessViolation);   
                            UIThreadHelper.RunInUIThreadRunner(new Action(SaveActiveExcelWorkbook), false);
                        }
                    }
                    #endregion

                    #region PowerPoint
                    // PowerPoint runs the same menu-bar control, with no fallback.
                    if (base.HostApplication is PowerPoint._Application)
                    {
                        excelMenu =
                            PowerPointApp.CommandBars.ActiveMenuBar.FindControl(Type.Missing, 3, Type.Missing, Type.Missing, true);
                        excelMenu.Execute();
                    }
                    #endregion
                }
                catch (COMException cEx)
                {
                    // A COMException with this error code shows the No_Domain_error resource. Any
                    // other COM error shows the network error format with the exception's message.
                    // Both are logged.
                    if (cEx.ErrorCode == -2147467259)
                    {
                        MessageBoxHandler.ShowError(resourceProvider.GetStringResource("No_Domain_error"));
                    }
                    else
                    {
                        MessageBoxHandler.ShowError(resourceProvider.GetStringResource(Resources.Constant.Network_error_message_format),
                                                    cEx.Message);
                    }
                    LoggerManager.Logger.Error("Error: ", cEx);
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Error("Error: ", ex);
                    MessageBoxHandler.ShowError(resourceProvider.GetStringResource(Resources.Constant.Common_error_message_format), ex.Message);
                }
                finally
                {
                    IsCommandRunning = false;
                }
            }
            else
            {
                LoggerManager.Logger.Warn("SolvaTra addin is still processing another task. This task is ignored.");
            }
        }
        
        /// <summary>
        /// Ribbon-level equivalent of MarkSaveRequested. It only sets SaveRequested, and the host's
        /// own save event does the work.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRibbonSaveRequested(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            SaveRequested = true;
        }

        /// <summary>
        /// The activation is forwarded to the PowerPoint handler. The cast with as passes null when
        /// docObject is not a Presentation, and the object then goes through the common activation
        /// logic.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPowerPointWindowActivate(object sender, object docObject, object docWindow)
        {
            // Handling of document parameters displaying logic, according to active window
            PowerPointDocumentHandler.PowerPointWindowActivate(docObject as PowerPoint.Presentation);
            HandleDocumentActivated(sender, docObject);
        }

        /// <summary>
        /// Refreshes ribbon control state only when the active document changes. The != on object
        /// compares references, so activating the same document twice updates once, and a null
        /// document is ignored. Excel workbooks are additionally passed to ExcelDocumentHandler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDocumentActivated(object sender, object docObject)
        {
            var workbook = docObject;
            if (workbook == null)
                return;

            if (LastActiveDocument!=workbook)
            {
                LastActiveDocument = workbook;
                UpdateControlsState(DocumentState.Get(DocumentHandlerCommon.GetDocumentHandler(workbook)));
                if (workbook is Excel.Workbook)
                {
                    ExcelDocumentHandler.ExcelWindowActivate((Excel.Workbook)workbook);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDocumentOpen(object sender, object docObject)
        {
            // WaitOne without a timeout blocks this handler until StartupGate is signalled.
            StartupGate.WaitOne();
            LoggerManager.Logger.Info("Document open handling started");
            // IgnoreOpen works once: it is cleared here, so only the next open is skipped.
            // MarkProtectedViewOpened sets it.
            if (OfficeDocumentHelper.IgnoreOpen)
            {
                OfficeDocumentHelper.IgnoreOpen = false;
                LoggerManager.Logger.Info("Document open ignored");
                return;
            }
            object document = docObject;
            if (document != null)
            {
                IDocumentHandler docHandler = DocumentHandlerCommon.GetDocumentHandler(document);
                // Documents that are not visible get no DocumentState.
                if (!docHandler.IsVisible)
                {
                    return;
                }
                try
                {
                    // Failures while opening document state are logged as warnings only, so the
                    // host's open continues.
                    DocumentState.Open(DocumentHandlerCommon.GetDocumentHandler(document));
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Warn("Failed to open document state", ex);
                }
            }
        }

        /// <summary>
        /// On shutdown, saves the command bar's visibility to configuration and then calls
        /// serviceCore.OnShutdown when a service exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnApplicationShutdown(object sender, EventArgs e)
        {
            LoggerManager.Logger.Info("AddinModule_OnShutdown STARTS.");
            
            #region 01: Record the pane status before shuting down the addin.

            LoggerManager.Logger.Info("Record the pane status before shuting down the addin STARTS.");

            // The Word bar is checked first, and only one setting is written. When it is not
            // connected, the OfficeCommandBar state is stored under the Excel or PowerPoint key
            // that matches the host. Other hosts write nothing.
            if (WordCommandBar.IsConnected)
            {
                ConfigManager.SetSetting(ConfigManager.SettingName.UserNotbookBarVisible, WordCommandBar.Visible.ToString());
            }
            else if (OfficeCommandBar.IsConnected)
            {
                if (HostApplication is Excel._Application)
                {
                    ConfigManager.SetSetting(ConfigManager.SettingName.ExcelUserNoteBookBarVisible, OfficeCommandBar.Visible.ToString());
                }
                else if (HostApplication is PowerPoint._Application)
                {
                    ConfigManager.SetSetting(ConfigManager.SettingName.PowerPointUserNoteBookBarVisible, OfficeCommandBar.Visible.ToString());
                }
            }
            
            LoggerManager.Logger.Info("Record the pane status before shuting down the addin END.");

            #endregion

            LoggerManager.Logger.Info("Last business job STARTS.");

            #region 02: ServiceCore finalize if serviceCore object in active state.
            
            if (serviceCore != null)
            {
                serviceCore.OnShutdown();
            }
            #endregion
            LoggerManager.Logger.Info("AddinModule_OnShutdown ENDS.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnActivate(object sender, EventArgs e)
        {
            // Activation handling is skipped while IsWordEnvelopeVisible is true. Otherwise the
            // active document goes through the shared activation logic, which ignores null.
            if (IsWordEnvelopeVisible())
            {
                LoggerManager.Logger.Info("STOPS because of wd98 workaround to handle misbehavior of Word which auto create a blank document.");
                return;
            }
            HandleDocumentActivated(sender, GetActiveDocument());
        }

        /// <summary>
        /// True only for Word reporting version "8.0" with at least one window and an active window
        /// whose envelope is visible. A null WordApp, any other version, or any exception (logged)
        /// gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsWordEnvelopeVisible()
        {
            try
            {
                Word._Application wordApp = WordApp;
                if (wordApp != null && wordApp.Version == "8.0" && wordApp.Windows.Count > 0 && wordApp.ActiveWindow != null)
                {
                    return wordApp.ActiveWindow.EnvelopeVisible;
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Warn("Exception", ex);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProtectedViewWordBeforeEdit(object sender, ADXWordProtectedViewWindowBeforeEditEventArgs e)
        {
            MarkProtectedViewOpened();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProtectedViewExcelBeforeEdit(object sender, ADXExcelProtectedViewWindowBeforeEditEventArgs e)
        {
            MarkProtectedViewOpened();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProtectedViewPowerPointBeforeEdit(object sender, ADXPowerPointProtectedViewWindowBeforeEditEventArgs e)
        {
            MarkProtectedViewOpened();
        }

        /// <summary>
        /// Shared by the three protected-view before-edit hooks. It sets IgnoreOpen, so the next
        /// HandleDocumentOpen call returns without creating document state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MarkProtectedViewOpened()
        {
            LoggerManager.Logger.Info("Document in protected view edited");
            OfficeDocumentHelper.IgnoreOpen = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProtectedViewPowerPointBeforeClose(object sender, ADXPowerPointProtectedViewWindowBeforeCloseEventArgs e)
        {
            HandleProtectedViewClose(sender);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProtectedViewWordBeforeClose(object sender, ADXWordProtectedViewWindowBeforeCloseEventArgs e)
        {
            HandleProtectedViewClose(sender);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProtectedViewExcelBeforeClose(object sender, ADXExcelProtectedViewWindowBeforeCloseEventArgs e)
        {
            // Only the Excel variant logs before delegating. All three protected-view close hooks
            // run the same handler.
            LoggerManager.Logger.Info("Document in protected view closed");
            HandleProtectedViewClose(sender);
        }


        /// <summary>
        /// Runs open handling for the currently active document. A pending IgnoreOpen from a
        /// protected-view edit is consumed by this call instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleProtectedViewClose(object sender)
        {
            LoggerManager.Logger.Info("OfficeDocumentHelper to Ignore");
            HandleDocumentOpen(sender, GetActiveDocument());
        }

        /// <summary>
        /// The pressed argument is ignored. This runs SaveOnline, the same method OnSettingsChanged
        /// calls. Go by the method called, not the handler's name, when tracing a button.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnShowSettingsClick(object sender, IRibbonControl control, bool pressed)
        {
            SaveOnline();
        }

        /// <summary>
        /// Forwards to EmailDocument, the same action as index 0 of the sync menu.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSyncNowClick(object sender, IRibbonControl control, bool pressed)
        {
            EmailDocument();
        }

        /// <summary>
        /// Forwards to CopyLinkToClipboard, the same action as index 2 of the sync menu.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnShowHelpClick(object sender, IRibbonControl control, bool pressed)
        {
            CopyLinkToClipboard();
        }

        /// <summary>
        /// The next four handlers forward to the same four methods that OnConflictMenuAction
        /// chooses for OpenItem, PublishItem, ReviewItem and ShareItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnOpenItemClick(object sender, IRibbonControl control, bool pressed)
        {
            PreviewMerge();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPublishClick(object sender, IRibbonControl control, bool pressed)
        {
            ManualMerge();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnReviewClick(object sender, IRibbonControl control, bool pressed)
        {
            AutoMerge();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnShareClick(object sender, IRibbonControl control, bool pressed)
        {
            OverwriteContent();
        }

        /// <summary>
        /// The next five handlers run the methods the status menu maps to indices 0 through 4, in
        /// the same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnLoginClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowAccountsForm();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSignOutClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowOptionsDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnStatusClick(object sender, IRibbonControl control, bool pressed)
        {
            CheckForUpdates();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnLogsClick(object sender, IRibbonControl control, bool pressed)
        {
            SendFeedbackRequest();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnClearCacheClick(object sender, IRibbonControl control, bool pressed)
        {
            ReportBug();
        }

        /// <summary>
        /// Forwards to OpenUrlInBrowser, the same action as index 1 of the sync menu.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUpdatesClick(object sender, IRibbonControl control, bool pressed)
        {
            OpenUrlInBrowser();
        }

        /// <summary>
        /// Runs OnComboTextApplied. OnFiltersClick below runs OnComboTextEntered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnConflictsClick(object sender, IRibbonControl control, bool pressed)
        {
            OnComboTextApplied();
        }

        /// <summary>
        /// Forwards to OpenOnlineDocument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHistoryClick(object sender, IRibbonControl control, bool pressed)
        {
            OpenOnlineDocument();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFiltersClick(object sender, IRibbonControl control, bool pressed)
        {
            OnComboTextEntered();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSettingsChanged(object sender, IRibbonControl control, bool pressed)
        {
            SaveOnline();
        }

        /// <summary>
        /// Runs SyncNow, the same action as OnRefreshToolbarClick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRefreshViewClick(object sender, IRibbonControl control, bool pressed)
        {
            SyncNow();
        }

        /// <summary>
        /// Dispatches on the clicked item's Id by comparing it with each known item's Id in turn.
        /// The first match wins, an unknown Id does nothing, and Index is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnConflictMenuAction(object sender, IRibbonControl control, string Id, int Index)
        {
            if (Id == OpenItem.Id)
            {
                PreviewMerge();
            }
            else if (Id == PublishItem.Id)
            {
                ManualMerge();
            }
            else if (Id == ReviewItem.Id)
            {
                AutoMerge();
            }
            else if (Id == ShareItem.Id)
            {
                OverwriteContent();
            }
            else if(Id == SyncItem.Id)
            {
                CheckForFileUpdates();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAboutClick(object sender, IRibbonControl control, bool pressed)
        {
            CollaborateDocument();
        }

        /// <summary>
        /// Passes the toggle's pressed state directly to SetDashboardVisible, so pressing shows and
        /// releasing hides according to that method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnToggleClick(object sender, IRibbonControl control, bool pressed)
        {
            SetDashboardVisible(pressed);
        }

        /// <summary>
        /// Dispatches on the item's position; Id is ignored. For example, Index 1 opens the URL in
        /// the browser. Indices outside 0 to 2 do nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSyncMenuAction(object sender, IRibbonControl control, string Id, int Index)
        {
            switch (Index)
            {
                case 0:
                    EmailDocument();
                    break;
                case 1:
                    OpenUrlInBrowser();
                    break;
                case 2:
                    CopyLinkToClipboard();
                    break;
            }
        }

        /// <summary>
        /// Dispatches on position 0 to 4: accounts, options, updates check, feedback, bug report.
        /// Any other index is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnStatusMenuAction(object sender, IRibbonControl control, string Id, int Index)
        {
            switch (Index)
            {
                case 0:
                    ShowAccountsForm();
                    break;
                case 1:
                    ShowOptionsDialog();
                    break;
                case 2:
                    CheckForUpdates();
                    break;
                case 3:
                    SendFeedbackRequest();
                    break;
                case 4:
                    ReportBug();
                    break;
            }
        }

        /// <summary>
        /// Same action as OnRefreshViewClick, so the refresh runs identically from either control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRefreshToolbarClick(object sender, IRibbonControl control, bool pressed)
        {
            SyncNow();
        }
    }//End of OfficeAddInModuleClass
}//End of namespace
