using WorkbookSessions;

namespace IxriVia.Merge.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    public sealed partial class ExcelMergeHandler
    {
        /// <summary>The workbook this handler was made for (the key in excelMergeHandlers).</summary>
        private readonly Excel.Workbook _workbook;

        public ExcelMergeHandler(Excel.Workbook workbook)
        {
            _workbook = workbook;
            _wrapper = new WorkbookHandle(workbook.Name, workbook);
            excelMergeHandlers[workbook] = this;
        }

        /// <summary>Ends a running merge (pane and diff session) and forgets the workbook.</summary>
        public void Dispose()
        {
            CloseMergeSession();
            CleanupMergeSession();
            excelMergeHandlers.Remove(_workbook);
        }
    }
}
