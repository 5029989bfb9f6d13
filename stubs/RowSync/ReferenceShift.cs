// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel): what Excel does to the
// formulas of a workbook when rows or columns of a sheet are inserted or deleted. References
// qualified with the quoted sheet name ('Sheet'!B5, 'Sheet'!5:5, 'Sheet'!B:B) move along; a
// reference into deleted rows or columns becomes #REF!.
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    internal static class ReferenceShift
    {
        private static int ColumnIndex(string letters)
        {
            int index = 0;
            foreach (char c in letters) index = index * 26 + c - 'A' + 1;
            return index;
        }

        private static readonly Regex Reference = new Regex(@"\$?([A-Z]{1,3})?\$?(\d+)?(:\$?([A-Z]{1,3})?\$?(\d+)?)?");

        internal static void Shift(Range range, bool vertical, int by, bool delete)
        {
            string prefix = "'" + range.Worksheet.Name.Replace("'", "''") + "'!";
            var pattern = new Regex(Regex.Escape(prefix) + Reference);
            int start = vertical ? range.Row : range.Column, length = vertical ? range.RowCount : range.ColumnCount;
            bool whole = vertical ? range.ColumnCount == 16384 : range.RowCount == 1048576;
            foreach (Worksheet sheet in range.Worksheet.Parent.Worksheets.List)
            {
                foreach (CellValue cell in sheet.CellData.Values)
                {
                    if (!cell.Formula.Contains(prefix)) continue;
                    cell.Formula = pattern.Replace(cell.Formula, m =>
                    {
                        string column = m.Groups[1].Value, row = m.Groups[2].Value;
                        // A cell moves with its row (or column); a whole row or column range only when whole rows (columns) move.
                        string moving = vertical ? row : column;
                        if (moving.Length == 0 || (!whole && (vertical ? column : row).Length == 0)) return m.Value;
                        int position = vertical ? int.Parse(row) : ColumnIndex(column);
                        if (delete && position >= start && position < start + length) return prefix + "#REF!";
                        if (position < (delete ? start + length : start)) return m.Value;
                        position += by;
                        string moved = vertical ? position.ToString() : Range.ColumnName(position);
                        return prefix + (vertical ? column + moved + (m.Groups[3].Success ? ":" + column + moved : string.Empty)
                            : moved + row + (m.Groups[3].Success ? ":" + moved + row : string.Empty));
                    });
                }
            }
        }
    }
}
