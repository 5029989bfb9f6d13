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
        PowerPointPresentationX //.pptx
    }
}
