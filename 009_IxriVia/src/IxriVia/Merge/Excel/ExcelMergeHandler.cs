/*
 * Merges an open Excel workbook with a newer version of the same file and keeps a baseline copy
 * for later three-way comparisons. AutoMerge saves the current workbook into a fresh temporary
 * folder and opens the new version beside it. It then points the handle at that new workbook and
 * compares it with the saved copy and the baseline; differences go to a MergeSession shown in a
 * conflicts pane. The handle, baseline path, diff session and pane session are shared by all
 * methods, and AutoMerge first tears down any session left over. During a merge, after a content
 * replacement and before a save, the baseline becomes a fresh copy of the workbook held by the
 * handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using static SolvaTra.AddinCommon.OfficeDocumentHelper;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

using MergeCore;
using Reflection;
using StringResources;
using WorkbookDiffing;
using WorkbookSessions;
using WorkbookTools;


namespace IxriVia.Merge.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    public sealed partial class ExcelMergeHandler : IMergeHandler, IDisposable
    {
        #region ~CONST~

        /// <summary>
        /// Defined merge action capabilities for an Excel workbook.
        /// </summary>
        private static readonly MergeCapabilities ExcelCapabilities = new MergeCapabilities
        {
            CanAutoMerge = true,
            CanManualMerge = false,
            CanPreviewMerge = false,
            CanReplaceContent = true,
            NeedBaseLineFile = true,
            ShowManualMerge = false,
            ShowPreviewMerge = false
        };
        #endregion

        #region ~VAR'S~
        /// <summary>
        /// Instance of the logger.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Consulted only by OnDocumentBeforeUpload: a workbook found as a key skips the pane
        /// refresh and is only logged at debug level.
        /// </summary>
        private static readonly Dictionary<Excel.Workbook, ExcelMergeHandler> excelMergeHandlers = new Dictionary<Excel.Workbook, ExcelMergeHandler>();

        /// <summary>
        /// The wrapper.
        /// </summary>
        private WorkbookHandle _wrapper;

        /// <summary>
        /// The single instance
        /// </summary>
        private static ExcelMergeHandler _oSingleton;

        /// <summary>
        /// The base line file path
        /// </summary>
        private string _baseLineFilePath;

        /// <summary>
        /// The low level merge handler.
        /// </summary>
        private WorkbookDiffSession _merger;

        /// <summary>
        /// The pane controller
        /// </summary>
        private MergeSession _paneController;

        /// <summary>
        /// The base line version information
        /// </summary>
        private BaseLineVersionInfo _baseLineVersionInfo;
        #endregion

        #region ~PROPS'~
        /// <summary>
        /// True only when no diff session is alive and the baseline path resolves to an existing
        /// file. Reading BaseLineFilePath here can consume a pending BaseLineVersionInfo as a side
        /// effect.
        /// </summary>
        public bool AllowCoAuthoring
        {
            get { return _merger == null && !string.IsNullOrEmpty(BaseLineFilePath) && File.Exists(BaseLineFilePath); }
        }

        /// <summary>
        /// Resolves a pending BaseLineVersionInfo into a path lazily, on first read.
        /// </summary>
        public string BaseLineFilePath
        {
            get
            {
                if (this.BaseLineVersionInfo != null)
                {
                    string baseLineFile = MergeHandlerCommon.GetBaseLineFile(this.BaseLineVersionInfo);
                    if (!string.IsNullOrEmpty(baseLineFile))
                    {
                        _baseLineFilePath = baseLineFile;
                    }
                    // The version info is cleared even when resolution returned nothing, so the
                    // old path is kept and resolution is not retried. For example, if the info is
                    // set but GetBaseLineFile returns "", the previous _baseLineFilePath is
                    // returned and the info becomes null.
                    this.BaseLineVersionInfo = null;
                }
                return _baseLineFilePath;
            }
            set { _baseLineFilePath = value; }
        }

        public BaseLineVersionInfo BaseLineVersionInfo
        {
            get { return _baseLineVersionInfo; }
            set { _baseLineVersionInfo = value; }
        }

        public MergeCapabilities Capabilities
        {
            // One static instance is shared by every handler. Only auto merge and content
            // replacement are enabled, and a baseline file is required.
            get { return ExcelCapabilities; }
        }
        #endregion

        #region ~CTOR~
        /// <summary>
        /// Creates the shared handler on first use and refreshes its pane. Once the handler exists,
        /// the workbook argument is ignored and the handler stays bound to the first workbook it
        /// was given.
        /// </summary>
        public static void DoStuff(Excel.Workbook activeDocument)
        {
            using (new ExcelUIHelper(false))
            {
                if (_oSingleton == null)
                {
                    _oSingleton = new ExcelMergeHandler(activeDocument);
                }
                _oSingleton._wrapper.RefreshPane(false);
            }
        }

        public static void DoStuff2(Excel.Workbook activeDocument)
        {
            if (_oSingleton == null)
            {
                _oSingleton = new ExcelMergeHandler(activeDocument);
            }
            // Both path parts come from resource strings. The merge runs on the shared handler,
            // which is created here if it does not exist yet.
            _oSingleton.AutoMerge(Path.Combine(ResourceStrings.GetString(64204), ResourceStrings.GetString(64258)));
        }

        public static void DoStuff3(Excel.Workbook activeDocument)
        {
            if (_oSingleton == null)
            {
                _oSingleton = new ExcelMergeHandler(activeDocument);
            }
            _oSingleton.AutoMerge(Path.Combine(ResourceStrings.GetString(64282), ResourceStrings.GetString(64336)));
        }

        /// <summary>
        /// A null workbook does nothing. Otherwise, for a workbook not in excelMergeHandlers, a
        /// handler lives only for one pane refresh and is disposed when the using block ends.
        /// </summary>
        public static void OnDocumentBeforeUpload(Excel.Workbook workbook)
        {
            if (workbook != null)
            {
                if (!excelMergeHandlers.ContainsKey(workbook))
                {
                    using (NDC.Push(ResourceStrings.GetString(64360)))
                    {
                        using (ODC opContext = new ODC(ResourceStrings.GetString(64394)))
                        {
                            using (new ExcelUIHelper(false))
                            {
                                opContext.AddOperationData(new string[] { workbook.Name });
                                log.InfoFormat(ResourceStrings.GetString(64428), workbook.Name);
                                using (ExcelMergeHandler mergeHandler = new ExcelMergeHandler(workbook))
                                {
                                    mergeHandler._wrapper.RefreshPane(false);
                                }
                                opContext.Successful = true;
                            }
                        }
                    }
                }
                else
                {
                    log.Debug(ResourceStrings.GetString(64558));
                }
            }
        }
        #endregion

        #region ~FUNC'~

        /// <summary>
        /// Called after the workbook save operation completed.
        /// </summary>
        public void AfterSave()
        {
        }

        /// <summary>
        /// Performs task to do an automated merge.
        /// </summary>
        /// <param name="newVersionPath"></param>
        public void AutoMerge(string newVersionPath)
        {
            using (new GDC())
            using (ThreadProp.Add(ResourceStrings.GetString(64798), _wrapper.GetWorkbook().Name))
            using (ThreadProp.Add(ResourceStrings.GetString(64810), Path.GetFileName(this._baseLineFilePath)))
            using (NDC.Push(ResourceStrings.GetString(64830)))
            using (ODC opContext = new ODC(ResourceStrings.GetString(64852), this._wrapper.GetWorkbook().Name))
            {
                // An open conflicts pane is closed before a new merge starts, so a pane never
                // refers to an outdated session.
                if (this._paneController != null)
                {
                    CloseMergeSession();
                }

                // A diff session left from an earlier merge is disposed with a warning instead of
                // failing the merge.
                if (this._merger != null)
                {
                    log.Warn(ResourceStrings.GetString(64874));
                    CleanupMergeSession();
                }
                
                try
                {
                    log.InfoFormat(ResourceStrings.GetString(64970), this._wrapper.GetWorkbook().Name, newVersionPath);

                    using (new ExcelUIHelper(false))
                    {
                        // Get the name of the worksheet that was active before opening.
                        var activeWorksheet = _wrapper.GetWorkbook().ActiveSheet as Excel.Worksheet;
                        var activeWorksheetName = activeWorksheet != null ? activeWorksheet.Name : null;

                        // Moves Excel to a neighbouring sheet before the workbook is saved away
                        // and the new version is opened.
                        WorkbookExtensions.ActivateNeighbourSheet(_wrapper.GetWorkbook().Application);

                        // This is a trick determine a location for the merge of the current document with the new one.
                        // We can't choose a relative name as Excel can't open 2 different files with the same name that are split in different folders.
                        string sandboxBase = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(ResourceStrings.GetString(65036)));
                        Directory.CreateDirectory(sandboxBase);

                        // The new version keeps the workbook's own file name inside the temporary
                        // folder.
                        string tempBase = Path.Combine(sandboxBase, _wrapper.GetWorkbook().Name);

                        log.Info(ResourceStrings.GetString(65042));
                        Excel.Workbook activeDocument = _wrapper.GetWorkbook();
                        // The current workbook is saved under a prefixed name in the same folder,
                        // so the two files never share a name there. After SaveAs, activeDocument
                        // refers to this temporary copy.
                        string workbookPath = Path.Combine(sandboxBase, ResourceStrings.GetString(65150) + _wrapper.GetWorkbook().Name);
                        activeDocument.SaveAs(workbookPath, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Excel.XlSaveAsAccessMode.xlNoChange,
                                              Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                        
                        log.Info(ResourceStrings.GetString(65174));
                        // File.Copy throws if tempBase already exists, but the folder was just
                        // created under a new Guid, so it starts empty.
                        File.Copy(newVersionPath, tempBase);

                        log.Info(ResourceStrings.GetString(65288));
                        Excel.Workbook newDocument = _wrapper.GetApplication().Workbooks.Open(tempBase, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                                                                Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                                                                Missing.Value);
                        log.Info(ResourceStrings.GetString(65390));

                        // From here on, the handle points at the newly opened version rather than
                        // the user's workbook. Every later call through _wrapper, including
                        // SetSelectedWorksheet and RegisterConflicts, acts on that new workbook.
                        this._wrapper = new WorkbookHandle(ResourceStrings.GetString(65494), newDocument);
                        // MergeViewClosed is passed in as the callback, so closing the merge view
                        // ends both the pane and the diff session.
                        this._paneController = new MergeSession(this._wrapper, workbookPath, newVersionPath, MergeViewClosed);

                        try
                        {
                            log.Info(ResourceStrings.GetString(65518));
                            // The diff session reads the current baseline path here, before
                            // FinalizeMergeSession replaces it, so the comparison still uses the
                            // old baseline.
                            this._merger = new WorkbookDiffSession(this._wrapper, activeDocument, BaseLineFilePath);

                            log.Info(ResourceStrings.GetString(65580));
                            // Replaces the baseline with a copy of the freshly opened new version.
                            // A later merge therefore compares against this version, not the one
                            // the diff session was given.
                            FinalizeMergeSession();
                            log.Info(ResourceStrings.GetString(65620));

                            this._merger.Compare();
                            // With differences, the diff session stays alive for the pane to use.
                            // With none, it is disposed at once, which makes AllowCoAuthoring true
                            // again if the baseline file exists.
                            if (this._merger.Differences().Count > 0)
                            {
                                log.Info(ResourceStrings.GetString(65672) + this._merger.Differences().Count);
                                this._paneController.SetConflicts(this._merger.Differences());
                            }
                            else
                            {
                                CleanupMergeSession();
                            }
                        }
                        catch (Exception unexpectedException)
                        {
                            // A failure during the comparison is reported to the user but not
                            // rethrown. Sheet restoration, pane registration and marking the
                            // operation successful still run.
                            log.Error(ResourceStrings.GetString(65740), unexpectedException);
                            MessageBoxHandler.ShowError(MessageBoxButtons.OK, ResourceStrings.GetString(65830), Environment.NewLine);
                        }

                        if (activeWorksheetName != null)
                        {
                            SetSelectedWorksheet(activeWorksheetName);
                        }

                        IxriVia.TaskPanes.Excel.ExcelMergePane.RegisterConflicts(this._wrapper.GetWorkbook(), this._paneController);
                        opContext.Successful = true;
                    }
                }
                catch (Exception e)
                {
                    // Failures before the comparison, such as SaveAs, the copy or the open,
                    // dispose any diff session and rethrow. The pane session, if one was already
                    // created, is left in place.
                    log.ErrorFormat(ResourceStrings.GetString(65984), e, e.Message);
                    CleanupMergeSession();

                    throw;
                }
            }
        }

        /// <summary>
        /// Closes the pane first and then disposes the diff session. BeforeSave also uses this, to
        /// end a pending merge before saving.
        /// </summary>
        private void MergeViewClosed()
        {
            CloseMergeSession();
            CleanupMergeSession();
        }

        /// <summary>
        /// Performs actions to be done before save is invoked.
        /// </summary>
        public bool BeforeSave()
        {
            using (NDC.Push(ResourceStrings.GetString(66044)))
            using (ODC opContext = new ODC(ResourceStrings.GetString(66056)))
            {
                opContext.AddOperationData(new string[] { this._wrapper.GetWorkbook().Name });
                using (new ExcelUIHelper(false))
                {
                    // do we have an active merge session? do we have pending conflicts in the pane?
                    if (this._merger != null)
                    {
                        log.Info(ResourceStrings.GetString(66068));
                        var showMergeConflicts = MessageBoxHandler.ShowError(MessageBoxButtons.YesNo, ResourceStrings.GetString(66150));

                        if (showMergeConflicts == DialogResult.Yes)
                        {
                            MergeViewClosed();
                        }
                        else
                        {
                            // User cancelled, do not continue with the save method
                            opContext.Cancel();
                            return true;
                        }
                    }

                    WorkbookExtensions.ActivateNeighbourSheet(this._wrapper.GetWorkbook().Application);
                    this._wrapper.RefreshPane(false);
                    // The baseline becomes a copy of the workbook as it is about to be saved.
                    FinalizeMergeSession();

                    opContext.Successful = true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Empty because ExcelCapabilities sets CanManualMerge to false.
        /// </summary>
        public void ManualMerge(string newVersionPath)
        {
            // Excel does not require a manual merge.
        }

        /// <summary>
        /// Performs task to open the preview file.
        /// </summary>
        public string Preview(string newVersionPath)
        {
            // Always null, matching CanPreviewMerge set to false.
            return null;
        }

        public void ReplaceContent(string newVersionPath)
        {
            using (NDC.Push(ResourceStrings.GetString(66296)))
            using (ODC opContext = new ODC(ResourceStrings.GetString(66328)))
            {
                // Only a leftover diff session is disposed here; an open pane session is left as
                // it is.
                if (this._merger != null)
                {
                    log.Warn(ResourceStrings.GetString(66360));
                    CleanupMergeSession();
                }
                using (new ExcelUIHelper(false))
                {
                    // Get the name of the worksheet that was active before opening.
                    var activeWorksheet = _wrapper.GetWorkbook().ActiveSheet as Excel.Worksheet;
                    var activeWorksheetName = activeWorksheet != null ? activeWorksheet.Name : null;

                    log.Info(ResourceStrings.GetString(66456));
                    // The import reads a temporary copy, so newVersionPath itself is never opened
                    // by Excel.
                    string tempDocumentPath = TempFileHandler.GetTempFilePathByBase(newVersionPath);
                    File.Copy(newVersionPath, tempDocumentPath);

                    log.Info(ResourceStrings.GetString(66542));
                    // Records the sheets that exist before the import, so the catch block can tell
                    // which sheets the import added.
                    var sheetsBefore = new List<Excel.Worksheet>();
                    foreach (Excel.Worksheet worksheet in this._wrapper.GetWorkbook().Worksheets)
                    {
                        sheetsBefore.Add(worksheet);
                    }
                    try
                    {
                        WorkbookExtensions.ImportWorkbookContent(this._wrapper.GetWorkbook(), tempDocumentPath);
                    }
                    catch
                    {
                        // An import stopped part-way (where a hidden string names the placeholder
                        // sheet) takes back the sheets it added, so the workbook stays as it was.
                        foreach (Excel.Worksheet worksheet in this._wrapper.GetWorkbook().Worksheets)
                        {
                            if (!sheetsBefore.Contains(worksheet))
                            {
                                worksheet.Delete();
                            }
                        }
                        if (activeWorksheet != null)
                        {
                            activeWorksheet.Activate();
                        }
                        // After the rollback the original exception is rethrown. The baseline is
                        // then not refreshed and the selection is not restored.
                        throw;
                    }

                    log.Info(ResourceStrings.GetString(66624));
                    // The baseline becomes a copy of the workbook with the imported content.
                    FinalizeMergeSession();
                    if (activeWorksheetName != null)
                    {
                        SetSelectedWorksheet(activeWorksheetName);
                    }
                }
                opContext.Successful = true;
            }
        }

        #endregion

        #region ~TASKS~
        /// <summary>
        /// Selects the named sheet and its cell A1. If that fails, it falls back to the first
        /// visible sheet in workbook order. Any failure in the fallback is logged and swallowed, so
        /// selection never interrupts a merge or replacement.
        /// </summary>
        private void SetSelectedWorksheet(string activeWorksheetName)
        {
            if (activeWorksheetName != null)
            {
                try
                {
                    try
                    {
                        log.DebugFormat(ResourceStrings.GetString(66664), activeWorksheetName);

                        var sheet = this._wrapper.GetSheet(activeWorksheetName);
                        sheet.GetWorksheet().Select(Missing.Value);
                        ((Excel.Range)sheet.GetWorksheet().Cells[1, 1]).Select();
                    }
                    catch (Exception e)
                    {
                        log.Warn(ResourceStrings.GetString(66722), e);
                        foreach (Excel.Worksheet worksheet in this._wrapper.GetWorkbook().Worksheets)
                        {
                            if (worksheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                            {
                                worksheet.Select(Missing.Value);
                                ((Excel.Range)worksheet.Cells[1, 1]).Select();
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warn(ResourceStrings.GetString(66788), e);
                }
            }
        }

        private void FinalizeMergeSession()
        {
            // Reading BaseLineFilePath here may first resolve a pending BaseLineVersionInfo, so
            // the logged value is the baseline that is about to be replaced.
            log.InfoFormat(ResourceStrings.GetString(66854), BaseLineFilePath);

            // The new baseline path is whatever FormulaRepairer.SaveWorkbookCopy returns for the
            // workbook currently held by the handle.
            BaseLineFilePath = FormulaRepairer.SaveWorkbookCopy(this._wrapper.GetWorkbook());
        }
        
        /// <summary>
        /// Disposes the diff session and logs and swallows any error. If Dispose throws, the field
        /// keeps its reference, so AllowCoAuthoring stays false and the next AutoMerge or
        /// ReplaceContent tries the dispose again.
        /// </summary>
        private void CleanupMergeSession()
        {
            try
            {
                if (this._merger != null)
                {
                    using (new ExcelUIHelper(false))
                    {
                        log.Info(ResourceStrings.GetString(66926));
                        this._merger.Dispose();
                        this._merger = null;
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat(ResourceStrings.GetString(66984), e, e.Message);
            }
            log.Debug(ResourceStrings.GetString(67066));
        }

        /// <summary>
        /// Pane closing and MergeSession disposal are guarded separately. A failure closing the
        /// pane is logged, and the pane session is still disposed and cleared.
        /// </summary>
        private void CloseMergeSession()
        {
            try
            {
                log.Info(ResourceStrings.GetString(67124));
                using (new ExcelUIHelper(false))
                {
                    try
                    {
                        log.Info(ResourceStrings.GetString(67180));
                        // The pane is looked up by the handle's current workbook, which after
                        // AutoMerge is the opened new version.
                        IxriVia.TaskPanes.Excel.ExcelMergePane.CloseConflictsPane(this._wrapper.GetWorkbook());
                        WorkbookExtensions.ActivateNeighbourSheet(this._wrapper.GetWorkbook().Application);
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat(ResourceStrings.GetString(67230), e, e.Message);
                    }
                    if (this._paneController != null)
                    {
                        log.Info(ResourceStrings.GetString(67354));
                        this._paneController.Dispose();
                        this._paneController = null;
                    }
                }

            }
            catch (Exception e)
            {
                log.ErrorFormat(ResourceStrings.GetString(67412), e, e.Message);
            }
            log.Debug(ResourceStrings.GetString(67494));
        }

        /// <summary>
        /// Handle closing of the Merge
        /// </summary>
        private void Merger_PaneClosed(ref bool cancel)
        {
            log.Info(ResourceStrings.GetString(67556));

            this.Dispose();
        }
        #endregion

        public IMergeSession StartBackgroundMergeSession(string newVersionPath)
        {
            // Always null; this handler offers no background merge session.
            return null;
        }
    }
}
