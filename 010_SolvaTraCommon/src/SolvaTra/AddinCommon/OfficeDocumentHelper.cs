using System;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace SolvaTra.AddinCommon
{
    /// <summary>
    /// The host program the add-in runs in, and the switches that tell the add-in's document
    /// handlers to let one save, close or open pass (the add-in's own work on documents).
    /// </summary>
    public static class OfficeDocumentHelper
    {
        private static Word._Application wordApp;
        private static Excel._Application excelApp;
        private static PowerPoint._Application ppApp;

        public static bool IgnoreSave { get; set; }
        public static bool IgnoreClose { get; set; }
        public static bool IgnoreOpen { get; set; }

        public static void SetWordApp(Word._Application app) { wordApp = app; }
        public static void SetExcelApp(Excel._Application app) { excelApp = app; }
        public static void SetPpApp(PowerPoint._Application app) { ppApp = app; }

        /// <summary>Opens a file in the host; with ignoreOpen the add-in does not treat it as a user's document.</summary>
        public static object OpenDocument(string path, bool ignoreOpen)
        {
            IgnoreOpen = ignoreOpen;
            if (excelApp != null) return excelApp.Workbooks.Open(path);
            if (wordApp != null) return wordApp.Open(path);
            if (ppApp != null) return ppApp.Open(path);
            throw new InvalidOperationException("No host application is set.");
        }

        /// <summary>
        /// While it lives, Excel's screen updating and events are set as asked (off for the add-in's
        /// background work); disposing puts them back.
        /// </summary>
        public sealed class ExcelUIHelper : IDisposable
        {
            private readonly Excel._Application app;
            private readonly bool screenUpdating, enableEvents;

            public ExcelUIHelper() : this(excelApp, true) { }
            public ExcelUIHelper(Excel._Application app) : this(app, true) { }
            public ExcelUIHelper(bool interactive) : this(excelApp, interactive) { }

            private ExcelUIHelper(Excel._Application app, bool interactive)
            {
                this.app = app;
                if (app == null) return;
                screenUpdating = app.ScreenUpdating;
                enableEvents = app.EnableEvents;
                app.ScreenUpdating = interactive && screenUpdating;
                app.EnableEvents = interactive && enableEvents;
            }

            public void Dispose()
            {
                if (app == null) return;
                app.ScreenUpdating = screenUpdating;
                app.EnableEvents = enableEvents;
            }
        }

        /// <summary>A workbook the add-in opens for its own work and closes, unsaved, when disposed.</summary>
        public sealed class WorkbookHandler : IDisposable
        {
            public WorkbookHandler(Excel._Application app, string path, bool visible, bool readOnly)
            {
                IgnoreOpen = true;
                try
                {
                    Workbook = app.Workbooks.Open(path, Type.Missing, readOnly);
                    Workbook.Windows[1].Visible = visible;
                }
                finally
                {
                    IgnoreOpen = false;
                }
            }

            public Excel.Workbook Workbook { get; private set; }

            public void Dispose()
            {
                if (Workbook == null) return;
                IgnoreClose = true;
                try
                {
                    Workbook.Close(false);
                }
                finally
                {
                    IgnoreClose = false;
                    Workbook = null;
                }
            }
        }
    }
}
