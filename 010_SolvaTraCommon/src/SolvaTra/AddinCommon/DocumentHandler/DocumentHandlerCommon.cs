using System;
using SolvaTra.Common.Core;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace SolvaTra.AddinCommon.DocumentHandler
{
    /// <summary>
    /// Gives the handler of a host document object (Word document, Excel workbook, PowerPoint
    /// presentation).
    /// </summary>
    public static class DocumentHandlerCommon
    {
        /// <summary>The handler of the document; null for an object no host handles.</summary>
        public static IDocumentHandler GetDocumentHandler(object document)
        {
            if (document is Excel.Workbook) return new ExcelDocumentHandler((Excel.Workbook)document);
            if (document is Word.Document) return new WordDocumentHandler((Word.Document)document);
            if (document is PowerPoint.Presentation) return new PowerPointDocumentHandler((PowerPoint.Presentation)document);
            return null;
        }

        /// <summary>True when the state is the one of this host document.</summary>
        public static bool AreSameDocuments(DocumentState state, object document)
        {
            return state != null && document != null && state.IsSameDocument(GetDocumentHandler(document));
        }
    }

    public class WordDocumentHandler : IDocumentHandler
    {
        private readonly Word.Document document;
        public WordDocumentHandler(Word.Document document) { this.document = document; }
        public object Document { get { return document; } }
        public string DocumentPath { get { return document.FullName; } }
        public bool IsVisible { get { return true; } }
        public bool IsReadOnly { get { return document.ReadOnly; } }
    }

    public class ExcelDocumentHandler : IDocumentHandler
    {
        private readonly Excel.Workbook workbook;
        public ExcelDocumentHandler(Excel.Workbook workbook) { this.workbook = workbook; }

        /// <summary>A workbook window got the focus (the Excel task panes follow it).</summary>
        public static event Action<Excel.Workbook> OnExcelWindowActivate;

        public object Document { get { return workbook; } }
        public string DocumentPath { get { return workbook.FullName; } }
        /// <summary>A workbook opened hidden (the add-in's own copies) has no visible window.</summary>
        public bool IsVisible { get { return workbook.Windows.Count > 0 && workbook.Windows[1].Visible; } }
        public bool IsReadOnly { get { return workbook.ReadOnly; } }

        public static void ExcelWindowActivate(Excel.Workbook workbook)
        {
            Action<Excel.Workbook> handler = OnExcelWindowActivate;
            if (handler != null && workbook != null) handler(workbook);
        }
    }

    public class PowerPointDocumentHandler : IDocumentHandler
    {
        private readonly PowerPoint.Presentation presentation;
        public PowerPointDocumentHandler(PowerPoint.Presentation presentation) { this.presentation = presentation; }
        public object Document { get { return presentation; } }
        public string DocumentPath { get { return presentation.FullName; } }
        public bool IsVisible { get { return true; } }
        public bool IsReadOnly { get { return presentation.ReadOnly == Microsoft.Office.Core.MsoTriState.msoTrue; } }

        /// <summary>A presentation window got the focus: the document states refresh what they show.</summary>
        public static void PowerPointWindowActivate(PowerPoint.Presentation presentation)
        {
            if (presentation != null) DocumentState.FocusGained();
        }
    }
}
