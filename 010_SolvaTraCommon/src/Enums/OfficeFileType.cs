/*
 * Office document kinds; Unknown is zero, the default for unset fields.
 */
namespace SolvaTra.Common.Enums
{
	public enum OfficeFileType
	{
		Unknown,
		WordDocument,
		WordDocumentX,
		ExcelSpreadsheet,
		ExcelSpreadsheetX,
		ExcelSpreadsheetMacro,
		PowerPointPresentation,
		PowerPointPresentationX,
	}
}
