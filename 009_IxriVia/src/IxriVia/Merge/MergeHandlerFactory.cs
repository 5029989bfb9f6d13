/*
 * Picks a merge handler for an Office document by testing its runtime type against the Word, Excel
 * and PowerPoint interop types in that order, and wraps the first match in its handler.
 */
using SolvaTra.Common.Interfaces;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace IxriVia.Merge
{
    public static class MergeHandlerFactory
    {
        public static IMergeHandler GetMergeHandler(object documentObj)
        {
            if (documentObj != null)
            {
                // Tests run in sequence and return on the first match, so a later check is reached
                // only when the earlier types do not fit.
                if (documentObj is Word.Document)
                    return new WordMergeHandler(documentObj as Word.Document);
                if (documentObj is Microsoft.Office.Interop.Excel.Workbook)
                {
                    return new Excel.ExcelMergeHandler(documentObj as Microsoft.Office.Interop.Excel.Workbook);
                }
                // The direct cast cannot throw here, because the preceding is test already
                // succeeded.
                if (documentObj is Microsoft.Office.Interop.PowerPoint.Presentation)
                    return new PowerPointMergeHandler((Microsoft.Office.Interop.PowerPoint.Presentation)documentObj);
            }

            // Callers must handle null: returned for a missing document or any type other than
            // Word, Excel or PowerPoint.
            return null;
        }
    }
}
