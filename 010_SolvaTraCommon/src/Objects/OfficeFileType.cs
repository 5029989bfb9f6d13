namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// Unknown comes first, so a default value means the type was not recognised.
    /// </summary>
    public enum OfficeFileType
    {
        Unknown,
        WordDocument, //.doc
        WordDocumentX, //.docx
        ExcelSpreadsheet, //.xls
        ExcelSpreadsheetX, //.xlsx
        ExcelSpreadsheetMacro, //.xlsm
        PowerPointPresentation, //.ppt
        PowerPointPresentationX, //.pptx
        OldExcel5, //.xls (Excel 5)
        // Names by Office version used by the icon managers.
        Word = WordDocument,
        Word97 = WordDocument,
        Word2007 = WordDocumentX,
        WordDocument2007 = WordDocumentX,
        Excel = ExcelSpreadsheet,
        Excel97 = ExcelSpreadsheet,
        Excel2007 = ExcelSpreadsheetX,
        Excel2007Macro = ExcelSpreadsheetMacro,
        PowerPoint = PowerPointPresentation,
        PowerPoint97 = PowerPointPresentation,
        PowerPoint2007 = PowerPointPresentationX,
        // Kinds of the Google Docs list (014).
        Pdf,
        Drawing,
        Text,
        Folder,
        Other,
        Document = WordDocument,
        Doc = WordDocument,
        Spreadsheet = ExcelSpreadsheet,
        XLS = ExcelSpreadsheet,
        Presentation = PowerPointPresentation,
        PPT = PowerPointPresentation,
        PDF = Pdf,
        // Names of the Google Sites provider (014).
        NONE = Unknown,
        MICROSOFT_WORD = WordDocument,
        MICROSOFT_EXCEL = ExcelSpreadsheet,
        MICROSOFT_POWERPOINT = PowerPointPresentation,
        MICROSOFT_WORD_NEW = WordDocumentX,
        MICROSOFT_EXCEL_NEW = ExcelSpreadsheetX,
        MICROSOFT_POWERPOINT_NEW = PowerPointPresentationX
    }
}
