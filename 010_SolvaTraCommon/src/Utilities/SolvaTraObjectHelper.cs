/*
 * Maps Office file names to OfficeFileType through a fixed extension table, and host applications
 * to the file types they open; nothing is kept between calls beyond that read-only table.
 */
using System.Collections.Generic;
using System.IO;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Office file types by extension and by host application.
    /// </summary>
    public static class SolvaTraObjectHelper
    {
        /// <summary>
        /// Keys are lower case with the leading dot, which is what GetTypeFromExtension looks up;
        /// the dictionary compares keys ordinally, so the lookup has to lower-case first.
        /// </summary>
        private static readonly Dictionary<string, OfficeFileType> TypesByExtension = new Dictionary<string, OfficeFileType>
        {
            { ".doc", OfficeFileType.WordDocument },
            { ".docx", OfficeFileType.WordDocumentX },
            { ".xls", OfficeFileType.ExcelSpreadsheet },
            { ".xlsx", OfficeFileType.ExcelSpreadsheetX },
            { ".xlsm", OfficeFileType.ExcelSpreadsheetMacro },
            { ".ppt", OfficeFileType.PowerPointPresentation },
            { ".pptx", OfficeFileType.PowerPointPresentationX }
        };

        /// <summary>
        /// The type of a file path or name by its extension; Unknown for others.
        /// </summary>
        public static OfficeFileType GetTypeFromExtension(string path)
        {
            OfficeFileType type;
            // Null or empty paths and names without an extension give an empty key, which finds
            // nothing. Example: "Q3.Final.XLSM" gives ".xlsm", so ExcelSpreadsheetMacro.
            string extension = string.IsNullOrEmpty(path) ? string.Empty : Path.GetExtension(path).ToLowerInvariant();
            return TypesByExtension.TryGetValue(extension, out type) ? type : OfficeFileType.Unknown;
        }

        /// <summary>
        /// The file types the application opens.
        /// </summary>
        public static List<OfficeFileType> GetFileTypesForApplication(OfficeApplicationType application)
        {
            switch (application)
            {
                case OfficeApplicationType.Word:
                    return new List<OfficeFileType> { OfficeFileType.WordDocument, OfficeFileType.WordDocumentX };
                case OfficeApplicationType.Excel:
                    return new List<OfficeFileType> { OfficeFileType.ExcelSpreadsheet, OfficeFileType.ExcelSpreadsheetX, OfficeFileType.ExcelSpreadsheetMacro };
                // Every value other than Word and Excel, including values outside the enum, lands
                // here and gets the PowerPoint types; each call builds a new list, so callers may
                // change it.
                default:
                    return new List<OfficeFileType> { OfficeFileType.PowerPointPresentation, OfficeFileType.PowerPointPresentationX };
            }
        }
    }
}
