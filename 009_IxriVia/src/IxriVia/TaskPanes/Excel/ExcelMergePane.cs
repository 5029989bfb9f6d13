/*
 * Keeps a shared map from workbook to merge session and uses it to decide whether an Excel task
 * pane hosting a merge control should be visible. RegisterConflicts and CloseConflictsPane update
 * the map and raise ConflictsChanged. Before the pane shows, and whenever a window activates, the
 * map is checked and SetTaskPaneVisibility is raised with the result.
 */
using System;
using System.Collections.Generic;
using AddinExpress.XL;
using SolvaTra.AddinCommon.DocumentHandler;
using SolvaTra.Common.Log;

namespace IxriVia.TaskPanes.Excel
{
    public class ExcelMergePane : ADXExcelTaskPane
    {
        internal static event Action<Microsoft.Office.Interop.Excel.Workbook, MergeCore.MergeSession> ConflictsChanged;
        /// <summary>
        /// Static, so every pane instance sees the same entries; it holds at most one session per
        /// workbook.
        /// </summary>
        private static readonly Dictionary<Microsoft.Office.Interop.Excel.Workbook, MergeCore.MergeSession> ChangedExcelMap = new Dictionary<Microsoft.Office.Interop.Excel.Workbook, MergeCore.MergeSession>();
        private readonly ExcelMergeControl _excelMergeControl;

        public static event Action<bool> SetTaskPaneVisibility;

        public ExcelMergePane()
        {
            _excelMergeControl = new ExcelMergeControl();
            _excelMergeControl.Dock = System.Windows.Forms.DockStyle.Fill;
            Controls.Add(_excelMergeControl);
            ADXBeforeTaskPaneShow += ExcelMergePane_ADXBeforeTaskPaneShow;
            ExcelDocumentHandler.OnExcelWindowActivate += ExcelDocumentHandler_OnExcelWindowActivate;
        }

        public static void CloseConflictsPane(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            // ConflictsChanged fires with a null session only when an entry actually existed.
            bool removed = ChangedExcelMap.Remove(workbook);
            if (removed)
                ConflictsChanged?.Invoke(workbook, null);
        }
        
        internal static void RegisterConflicts(Microsoft.Office.Interop.Excel.Workbook workbook, MergeCore.MergeSession update)
        {
            // Removing first lets Add succeed when the workbook already has a session; a null
            // update just clears the entry without raising ConflictsChanged.
            ChangedExcelMap.Remove(workbook);
            if (update != null)
            {
                LoggerManager.Logger.Info("apply added border value");
                ChangedExcelMap.Add(workbook, update);
                ConflictsChanged?.Invoke(workbook, update);
            }
        }

        private void ExcelMergePane_ADXBeforeTaskPaneShow(object sender, ADXBeforeTaskPaneShowEventArgs e)
        {
            //如果当前工作簿存在变更
            Microsoft.Office.Interop.Excel.Workbook currentWorkbook = ((Microsoft.Office.Interop.Excel.Application)(ExcelAppObj)).ActiveWorkbook;
            // With no active workbook or no session for it, the pane asks to be hidden and keeps
            // its previous model.
            if (currentWorkbook == null || !ChangedExcelMap.ContainsKey(currentWorkbook))
            {
                SetTaskPaneVisibility?.Invoke(false);
                return;
            }


            var changedSheets = ChangedExcelMap[currentWorkbook];
            _excelMergeControl.SetModel(changedSheets);

            // For example, three conflicts give a width of 400; a session with zero conflicts
            // gives 80.
            Width = changedSheets.Conflicts.Count > 0 ? 400 : 80;
            SetTaskPaneVisibility?.Invoke(true);
        }

        private static void ExcelDocumentHandler_OnExcelWindowActivate(Microsoft.Office.Interop.Excel.Workbook wb)
        {
            SetTaskPaneVisibility?.Invoke(ChangedExcelMap.ContainsKey(wb));
        }
    }
}
