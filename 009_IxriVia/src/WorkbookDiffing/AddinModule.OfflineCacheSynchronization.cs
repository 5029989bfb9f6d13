/*
 * Opens hidden copies of a workbook and of its cached counterpart, runs a fixed series of
 * comparison jobs over the three workbooks, collects their entries and finally closes the copies.
 * The constructor opens both copies and, if any step fails, disposes what it opened before
 * rethrowing. Compare must run before Differences returns anything but null: it first links each
 * sheet of the main document and main copy to the cache sheet with the same label, then runs the
 * jobs in order. Dispose closes both copies and deletes the main document's temporary sheets.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using App.ConflictResolution;
using SolvaTra.AddinCommon;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using PivotSync;
using Reflection;
using SelectionOptions;
using WorkbookSessions;
using WorkbookSync;
using WorkbookTools;
using WorksheetModel;
using WorksheetSync;
using WorksheetTools;
using Excel = Microsoft.Office.Interop.Excel;

namespace WorkbookDiffing
{
    /// <summary>
    /// Cache/Sync helper
    /// </summary>
    internal sealed class WorkbookDiffSession : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly WorkbookHandle cacheCopy;
        private readonly WorkbookHandle mainDocument;
        private readonly WorkbookHandle mainCopy;
        /// <summary>
        /// Null until Compare runs; each Compare call replaces it with a new list.
        /// </summary>
        private List<OptionBase> differences;

        public WorkbookDiffSession(WorkbookHandle mainWorkbook, Excel.Workbook excelFileUrl, string webUrl)
        {
            ArgChecker.AssertArgNotNull(mainWorkbook, "mainWorkbook");
            ArgChecker.AssertArgNotNull(excelFileUrl, "excelFileUrl");
            ArgChecker.AssertArgNotNullOrEmpty(webUrl, "webUrl");

            mainDocument = mainWorkbook;

            // Log output inside these blocks carries the workbook in its context; op.Successful is
            // set only after both copies are open.
            using (NDC.Push($"OfflineSynchronizer({excelFileUrl})"))
            using (var op = new ODC($"{excelFileUrl}"))
            {
                try
                {
                    log.Info($"Hiding document");
                    mainDocument.SetSuppressUI(false);

                    log.Info($"Opening copy of main document");
                    // Wraps the workbook passed as excelFileUrl; its window is hidden and its UI
                    // suppressed.
                    mainCopy = new WorkbookHandle($"Main copy: ({mainDocument})", excelFileUrl);
                    WorkbookExtensions.SetWindowVisible(mainCopy.GetWorkbook(), false);
                    mainCopy.SetSuppressUI(true);

                    log.Info($"Opening cache document");
                    // The cache workbook is opened from webUrl inside the main document's Excel
                    // application.
                    var wsBook = new OfficeDocumentHelper.WorkbookHandler((Excel._Application)mainDocument.GetApplication(), webUrl, false, true).Workbook;

                    log.Info($"Opening (temporary) copy of cache document");
                    cacheCopy = new WorkbookHandle($"Offline cache copy: ({webUrl})", wsBook);
                    WorkbookExtensions.SetWindowVisible(cacheCopy.GetWorkbook(), false);
                    cacheCopy.SetSuppressUI(true);

                    op.Successful = true;
                }
                catch (Exception)
                {
                    // Fields not yet assigned are still null and Dispose skips null copies, so
                    // only what was opened gets closed; rethrowing means no session object is
                    // returned.
                    Dispose();
                    throw;
                }
            }
        }

        public List<OptionBase> Differences()
        {
            return differences;
        }

        public void Compare()
        {
            Exception lastException = null;
            differences = new List<OptionBase>();

            log.Debug($"[Offline Synchronization Started]============================================================");
            // Links sheets across the three workbooks before any job executes, and may relabel
            // duplicate sheets (see GetInstanceInfo).
            SettingsDependentOperation();

            log.Info($"Create syncronization param for page count");
            var pagesSynchronizor = new SheetSync.SheetSyncJob(mainDocument, mainCopy, cacheCopy);
            // This first job is not guarded: if it throws, Compare exits at once, no later job
            // runs and the clipboard is not cleared.
            pagesSynchronizor.Execute();
            differences.AddRange(pagesSynchronizor.GetEntries());

            log.Info($"Create syncronization param for for insert at index");
            var insertAtIdxSynchronizor = new RowSyncJob(mainDocument, mainCopy, cacheCopy);
            // Each remaining job is guarded on its own, so one failure does not stop the rest; a
            // failed job adds no entries because AddRange follows Execute.
            try
            {
                insertAtIdxSynchronizor.Execute();
                differences.AddRange(insertAtIdxSynchronizor.GetEntries());
            }
            catch (Exception ex)
            {
                // Only the latest exception is kept, and it serves solely as a flag for the
                // message box below.
                lastException = ex;
                log.Error("Error encountered at insert at index param creation:", ex);
            }

            log.Info($"Create syncronization param for for deletions");
            var deletionSynchronizor = new SheetSync.Reconciliation.SheetSyncJob(mainDocument, mainCopy, cacheCopy);
            try
            {
                deletionSynchronizor.Execute();
                differences.AddRange(deletionSynchronizor.GetEntries());
            }
            catch (Exception ex)
            {
                lastException = ex;
                log.Error("Error encountered at deletion param creation:", ex);
            }

            log.Info($"Create syncronization param for for insert at bottom");
            var insertAtBottomSynchronizor = new WorkbookSyncJob(mainDocument, mainCopy, cacheCopy);
            try
            {
                insertAtBottomSynchronizor.Execute();
                differences.AddRange(insertAtBottomSynchronizor.GetEntries());
            }
            catch (Exception ex)
            {
                lastException = ex;
                log.Error("Error encountered at insert at bottom param creation:", ex);
            }


            log.Info($"Create syncronization param for for cell content");
            var cellContentSynchronizator = new PivotSyncTask(mainDocument, mainCopy, cacheCopy);
            try
            {
                cellContentSynchronizator.Execute();
                differences.AddRange(cellContentSynchronizator.GetEntries());
            }
            catch (Exception ex)
            {
                lastException = ex;
                log.Error("Error encountered at cell content param creation:", ex);
            }

            // With two or more entries a ConflictChoice built from the list is put first; with
            // zero or one, the list stays as the jobs produced it.
            if (differences.Count > 1)
            {
                log.Debug($"Creating move conflict global sync params");
                differences.Insert(0, new ConflictChoice(mainDocument, differences));
            }

            FormulaRepairer.ClearClipboard();

            // A single error box is shown however many jobs failed, after all entries are
            // collected.
            if (lastException != null)
            {
                MessageBoxHandler.ShowError(MessageBoxButtons.OK, "Errors encountered creating synchronization params. Changes information might not be accurate." +
                                                                  "{0} Please contact admins", Environment.NewLine);
            }
        }

        public void Dispose()
        {
            using (var silentIgnorer = new OfficeDocumentHelper.ExcelUIHelper(false))
            {
                // IgnoreClose is true only around the two Close calls; each Close has its own
                // catch, so a failure on the main copy still lets the cache copy close and the
                // flag is always reset.
                OfficeDocumentHelper.IgnoreClose = true;
                try
                {
                    if (mainCopy != null)
                        ((Excel._Workbook)mainCopy.GetWorkbook()).Close();
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Couldn't close old main file copy. Exception: {0}", ex, ex.Message);
                }
                try
                {
                    if (cacheCopy != null)
                        ((Excel._Workbook)cacheCopy.GetWorkbook()).Close();
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Couldn't close old cache file copy. Exception: {0}", ex, ex.Message);
                }
                OfficeDocumentHelper.IgnoreClose = false;

                try
                {
                    log.Info($"Offline Synchronizer. Deleting temp sheet(s)");
                    // Runs after the copies are closed, and touches only the main document.
                    RemoveTempSheets();
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Couldn't remove temp sheets. Exception: {0}", ex, ex.Message);
                }
            }
        }

        private void RemoveTempSheets()
        {
            if (mainDocument != null)
            {
                foreach (Excel.Worksheet sheet in ((Excel._Workbook)mainDocument.GetWorkbook()).Worksheets)
                {
                    if (sheet.Name.StartsWith("tmp_"))
                    {
                        sheet.Visible = Excel.XlSheetVisibility.xlSheetHidden;
                        sheet.Delete();
                    }
                }
            }
        }

        private void SettingsDependentOperation()
        {
            // Label-to-SheetRef maps for the main document and its copy; the cache copy is only
            // iterated, not indexed.
            var mainDocInstanceInfo = GetInstanceInfo(mainDocument);
            var cachedDocInstanceInfo = GetInstanceInfo(mainCopy);
            foreach (SheetRef docInstanceInfo in cacheCopy.GetSheetRefs())
            {
                var cachedInstanceId = WorksheetExtensions.GetSheetLabel(docInstanceInfo.GetWorksheet());
                var mainInstanceInfo = mainDocInstanceInfo.ContainsKey(cachedInstanceId) ? mainDocInstanceInfo[cachedInstanceId] : null;
                var cachInstancedInfo = cachedDocInstanceInfo.ContainsKey(cachedInstanceId) ? cachedDocInstanceInfo[cachedInstanceId] : null;
                // Each side is linked to the cache sheet and to the other side, which may be null:
                // a label found in the main document and cache but not in the main copy leaves the
                // main sheet with a null counterpart. Sheets with no cache match stay unlinked.
                if (mainInstanceInfo != null)
                {
                    mainInstanceInfo.SetCacheRef(docInstanceInfo);
                    mainInstanceInfo.SetCounterpart(cachInstancedInfo);
                }
                if (cachInstancedInfo != null)
                {
                    cachInstancedInfo.SetCacheRef(docInstanceInfo);
                    cachInstancedInfo.SetCounterpart(mainInstanceInfo);
                }
            }
        }

        private static Dictionary<string, SheetRef> GetInstanceInfo(WorkbookHandle document)
        {
            var infoSet = new Dictionary<string, SheetRef>();

            foreach (SheetRef docInstanceInfo in document.GetSheetRefs())
            {
                var url = WorksheetExtensions.GetSheetLabel(docInstanceInfo.GetWorksheet());
                // The first sheet with a label keeps it; each later duplicate gets a new
                // 32-hex-digit GUID ("N" format) written back to its worksheet, so the Add below
                // never meets a duplicate key.
                if (infoSet.ContainsKey(url))
                {
                    log.WarnFormat("Document {0} contains a setting that points to {1} ({2}) that has already been encoutered. Creating unique unique id for {2}", document, docInstanceInfo.GetName(), url);
                    url = Guid.NewGuid().ToString("N");
                    WorksheetExtensions.SetSheetLabel(docInstanceInfo.GetWorksheet(), url);
                }
                infoSet.Add(url, docInstanceInfo);
            }

            return infoSet;
        }
    }
}
