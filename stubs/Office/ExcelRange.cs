// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel): a range of cells of one
// worksheet, read and written as data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPasteType { xlPasteAll = -4104, xlPasteFormats = -4122, xlPasteComments = -4144, xlPasteFormulas = -4123, xlPasteValues = -4163 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }
    public enum XlCellType { xlCellTypeFormulas = -4123, xlCellTypeConstants = 2 }
    public enum XlDeleteShiftDirection { xlShiftUp = -4162, xlShiftToLeft = -4159 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }

    public class Range : IEnumerable
    {
        internal Range(Worksheet sheet, int row, int column, int rows, int columns)
        {
            Worksheet = sheet; Row = row; Column = column; RowCount = rows; ColumnCount = columns;
        }
        internal readonly int RowCount, ColumnCount;
        public Worksheet Worksheet { get; private set; }
        public Application Application { get { return Worksheet.Application; } }
        public int Row { get; private set; }
        public int Column { get; private set; }
        public int Count { get { return byRows ? RowCount : byColumns ? ColumnCount : RowCount * ColumnCount; } }
        public Range Rows { get { return new Range(Worksheet, Row, Column, RowCount, ColumnCount) { byRows = true }; } }
        public Range Columns { get { return new Range(Worksheet, Row, Column, RowCount, ColumnCount) { byColumns = true }; } }
        private bool byRows, byColumns;
        /// <summary>
        /// Areas gives the range itself in this stub, while Excel returns an Areas collection
        /// holding one Range per area.
        /// </summary>
        public Range Areas { get { return this; } }
        public Range EntireRow { get { return new Range(Worksheet, Row, 1, RowCount, 16384); } }
        public Range EntireColumn { get { return new Range(Worksheet, 1, Column, 1048576, ColumnCount); } }
        /// <summary>
        /// Row height and column width are kept on each Range object and start at these values, so
        /// a new Range for the same cells does not see a change; Excel stores them on the sheet.
        /// </summary>
        public double RowHeight { get; set; } = 15;
        public double ColumnWidth { get; set; } = 8.43;

        /// <summary>Cells[r, c] relative to this range; Rows[i]/Columns[i] when taken from Rows or Columns.</summary>
        public object this[object row, object column = null]
        {
            get
            {
                if (column == null || column == System.Type.Missing || column is System.Reflection.Missing)
                {
                    int i = Convert.ToInt32(row);
                    if (byColumns) return new Range(Worksheet, Row, Column + i - 1, RowCount, 1);
                    // A single index on a plain multi-cell range picks a whole row here, while
                    // Excel counts cells across and then down.
                    return new Range(Worksheet, Row + i - 1, Column, 1, ColumnCount);
                }
                return new Range(Worksheet, Row + Convert.ToInt32(row) - 1, Column + Convert.ToInt32(column) - 1, 1, 1);
            }
            set { ((Range)this[row, column]).Formula = value; }
        }
        /// <summary>Resize[rows, columns]: this range's top-left cell widened to that size.</summary>
        public Sizer Resize
        {
            get { return new Sizer(this); }
        }
        public sealed class Sizer
        {
            private readonly Range range;
            internal Sizer(Range range) { this.range = range; }
            public Range this[object rows, object columns = null] { get { return range.get_Resize(rows, columns); } }
        }
        public Range get_Resize(object rows = null, object columns = null)
        {
            return new Range(Worksheet, Row, Column, rows == null ? RowCount : Convert.ToInt32(rows), columns == null ? ColumnCount : Convert.ToInt32(columns));
        }
        public Range get_Offset(object rows = null, object columns = null)
        {
            return new Range(Worksheet, Row + (rows == null ? 0 : Convert.ToInt32(rows)), Column + (columns == null ? 0 : Convert.ToInt32(columns)), RowCount, ColumnCount);
        }
        public Range Cells { get { return this; } }
        public string Address { get { return CellName(Row, Column) + (Count > 1 ? ":" + CellName(Row + RowCount - 1, Column + ColumnCount - 1) : string.Empty); } }
        /// <summary>
        /// The address arguments are ignored, so the result is always the absolute A1 form; Excel
        /// honours the absolute, style, external and relative-to arguments.
        /// </summary>
        public string get_Address(object a = null, object b = null, object c = null, object d = null, object e = null) { return Address; }

        internal CellValue Data(bool create)
        {
            var key = Tuple.Create(Row, Column);
            CellValue value;
            if (!Worksheet.CellData.TryGetValue(key, out value) && create) Worksheet.CellData[key] = value = new CellValue();
            return value;
        }
        private IEnumerable<Range> EachCell()
        {
            for (int r = 0; r < RowCount; r++) for (int c = 0; c < ColumnCount; c++) yield return new Range(Worksheet, Row + r, Column + c, 1, 1);
        }
        public IEnumerator GetEnumerator()
        {
            if (byRows) return Enumerable.Range(1, RowCount).Select(i => this[i]).GetEnumerator();
            if (byColumns) return Enumerable.Range(1, ColumnCount).Select(i => this[i]).GetEnumerator();
            return EachCell().GetEnumerator();
        }

        /// <summary>One cell: its text or formula; more cells: an object[,] (1-based as Excel hands out).</summary>
        public object Formula
        {
            get
            {
                if (Count == 1) { CellValue d = Data(false); return d == null ? string.Empty : d.Formula; }
                var a = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColumnCount }, new[] { 1, 1 });
                foreach (Range c in EachCell()) a[c.Row - Row + 1, c.Column - Column + 1] = c.Formula;
                return a;
            }
            set
            {
                var array = value as object[,];
                foreach (Range c in EachCell())
                {
                    object v = array == null ? value : array[c.Row - Row + array.GetLowerBound(0), c.Column - Column + array.GetLowerBound(1)];
                    c.Data(true).Formula = v == null ? string.Empty : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        /// <summary>
        /// Only the top-left cell is checked; Excel gives null for a range that mixes formula and
        /// non-formula cells.
        /// </summary>
        public bool HasFormula { get { CellValue d = Data(false); return d != null && d.Formula.StartsWith("="); } }
        public object Value2
        {
            get
            {
                // Several cells give the stored strings as they are; Excel gives each cell's
                // value.
                if (Count > 1) return Formula;
                string f = (string)Formula;
                double n;
                if (f.Length == 0) return null;
                // A formula cell yields its formula text, and text that parses as a number yields
                // a double; Excel gives the calculated result and keeps text entered as text.
                return double.TryParse(f, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out n) ? (object)n : f;
            }
            set { Formula = value; }
        }
        /// <summary>
        /// Value is just Value2 here; Excel's Value also turns dates into DateTime and currency
        /// into Decimal.
        /// </summary>
        public object Value { get { return Value2; } set { Value2 = value; } }
        /// <summary>
        /// No number format is applied; Excel returns the text as it is displayed.
        /// </summary>
        public object Text { get { return Convert.ToString(Value2, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty; } }
        /// <summary>
        /// Only the top-left cell's font is returned, created on first use; Excel's Range.Font
        /// covers every cell of the range.
        /// </summary>
        public Font Font { get { return Data(true).Font; } }
        public Comment Comment { get { CellValue d = Data(false); return d == null || d.Comment == null ? null : new Comment(this); } }
        /// <summary>
        /// An existing comment is replaced here, where Excel raises an error on a cell that already
        /// has one.
        /// </summary>
        public Comment AddComment(object text = null) { Data(true).Comment = text == null ? string.Empty : (string)text; return new Comment(this); }
        public void ClearComments() { foreach (Range c in EachCell()) { CellValue d = c.Data(false); if (d != null) d.Comment = null; } }
        public void Clear()
        {
            foreach (var key in Worksheet.CellData.Keys.Where(k => k.Item1 >= Row && k.Item1 < Row + RowCount && k.Item2 >= Column && k.Item2 < Column + ColumnCount).ToList()) Worksheet.CellData.Remove(key);
        }
        public void ClearContents() { foreach (Range c in EachCell()) { CellValue d = c.Data(false); if (d != null) d.Formula = string.Empty; } }
        public object Select() { Worksheet.Parent.ActiveSheet = Worksheet; Application.Selection = this; return true; }
        public void Activate() { Select(); }

        /// <summary>Copies to a destination range, or to the clipboard when none is given.</summary>
        public object Copy(object destination = null)
        {
            if (destination is Range) { CopyTo((Range)destination, true, true); PivotTable.CopyWithin(this, (Range)destination); }
            else Application.Clipboard = Snapshot();
            return true;
        }
        public object Cut(object destination = null)
        {
            // The source is cleared at once, even without a destination; Excel keeps cut cells in
            // place until they are pasted.
            Range snap = Snapshot();
            Clear();
            if (destination is Range) snap.CopyTo((Range)destination, true, true); else Application.Clipboard = snap;
            return true;
        }
        public object PasteSpecial(XlPasteType paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
            object skipBlanks = null, object transpose = null)
        {
            Range source = Application.Clipboard as Range;
            if (source == null) return false;
            // The operation, skipBlanks and transpose arguments are ignored, and pasting values
            // copies the stored formula text instead of computed results, unlike Excel.
            source.CopyTo(this, paste == XlPasteType.xlPasteAll || paste == XlPasteType.xlPasteFormulas || paste == XlPasteType.xlPasteValues,
                paste == XlPasteType.xlPasteAll || paste == XlPasteType.xlPasteFormats, paste == XlPasteType.xlPasteAll || paste == XlPasteType.xlPasteComments);
            return true;
        }

        private Range Snapshot()
        {
            var holder = new Worksheet(Worksheet.Parent, "~clip");
            foreach (Range c in EachCell()) { CellValue d = c.Data(false); if (d != null) holder.CellData[Tuple.Create(c.Row, c.Column)] = d.Clone(); }
            return new Range(holder, Row, Column, RowCount, ColumnCount);
        }

        internal void CopyTo(Range dest, bool contents, bool formats, bool comments = true)
        {
            var copies = EachCell().Select(c => Tuple.Create(c.Row - Row, c.Column - Column, c.Data(false) == null ? null : c.Data(false).Clone())).ToList();
            foreach (var t in copies)
            {
                var target = new Range(dest.Worksheet, dest.Row + t.Item1, dest.Column + t.Item2, 1, 1);
                CellValue d = target.Data(true), s = t.Item3 ?? new CellValue();
                if (contents) d.Formula = s.Formula;
                if (formats) d.Font = s.Font.Clone();
                if (comments) d.Comment = s.Comment;
            }
        }

        /// <summary>Removes the rows (whole rows or taller than wide) or columns and shifts the rest up or left.</summary>
        public object Delete(object shift = null)
        {
            bool up = shift == null || shift is System.Reflection.Missing ? ColumnCount >= RowCount || ColumnCount == 16384 : (int)(XlDeleteShiftDirection)Convert.ToInt32(shift) == (int)XlDeleteShiftDirection.xlShiftUp;
            Shift(up, up ? -RowCount : -ColumnCount, true);
            return true;
        }
        /// <summary>
        /// copyOrigin is ignored; Excel uses it to choose where inserted cells take their
        /// formatting from.
        /// </summary>
        public object Insert(object shift = null, object copyOrigin = null)
        {
            bool down = shift == null || shift is System.Reflection.Missing ? ColumnCount >= RowCount || ColumnCount == 16384 : Convert.ToInt32(shift) == (int)XlInsertShiftDirection.xlShiftDown;
            Shift(down, down ? RowCount : ColumnCount, false);
            return true;
        }
        private void Shift(bool vertical, int by, bool delete)
        {
            var moved = new Dictionary<Tuple<int, int>, CellValue>();
            foreach (var c in Worksheet.CellData)
            {
                int r = c.Key.Item1, col = c.Key.Item2;
                bool inBand = vertical ? col >= Column && col < Column + ColumnCount : r >= Row && r < Row + RowCount;
                int pos = vertical ? r : col, start = vertical ? Row : Column, len = vertical ? RowCount : ColumnCount;
                if (inBand && delete && pos >= start && pos < start + len) continue;
                if (inBand && pos >= (delete ? start + len : start)) pos += by;
                moved[vertical ? Tuple.Create(pos, col) : Tuple.Create(r, pos)] = c.Value;
            }
            Worksheet.CellData.Clear();
            foreach (var m in moved) Worksheet.CellData[m.Key] = m.Value;
            if (Worksheet.Parent != null && Worksheet.Name != "~clip") ReferenceShift.Shift(this, vertical, by, delete);
        }

        public Range SpecialCells(XlCellType type, object value = null)
        {
            // The value argument is ignored; Excel uses it to restrict the match to numbers, text,
            // logicals or errors.
            var found = EachCell().Where(c => type == XlCellType.xlCellTypeFormulas ? c.HasFormula : c.Data(false) != null && !c.HasFormula && c.Data(false).Formula.Length > 0).ToList();
            if (found.Count == 0) throw new System.Runtime.InteropServices.COMException("No cells were found.", -2146827284);
            return new CellList(Worksheet, found);
        }

        public static string ColumnName(int column)
        {
            string s = string.Empty;
            for (; column > 0; column = (column - 1) / 26) s = (char)('A' + (column - 1) % 26) + s;
            return s;
        }
        internal static string CellName(int row, int column) { return "$" + ColumnName(column) + "$" + row; }

        internal static Range FromAddress(Worksheet sheet, string address)
        {
            var m = Regex.Matches(address.Replace("$", string.Empty), "([A-Z]+)([0-9]+)");
            Func<Match, int> col = x => x.Groups[1].Value.Aggregate(0, (a, ch) => a * 26 + ch - 'A' + 1);
            int r1 = int.Parse(m[0].Groups[2].Value), c1 = col(m[0]);
            int r2 = m.Count > 1 ? int.Parse(m[1].Groups[2].Value) : r1, c2 = m.Count > 1 ? col(m[1]) : c1;
            return new Range(sheet, Math.Min(r1, r2), Math.Min(c1, c2), Math.Abs(r2 - r1) + 1, Math.Abs(c2 - c1) + 1);
        }

        /// <summary>A set of single cells (what SpecialCells hands back).</summary>
        private sealed class CellList : Range
        {
            private readonly List<Range> cells;
            /// <summary>
            /// Row, Column, Count and Address describe only the first found cell; Excel's result
            /// spans every found cell.
            /// </summary>
            internal CellList(Worksheet sheet, List<Range> cells) : base(sheet, cells[0].Row, cells[0].Column, 1, 1) { this.cells = cells; }
            public new IEnumerator GetEnumerator() { return cells.GetEnumerator(); }
        }
    }
}
