using System;
using System.Collections.Generic;
using IxriVia.Merge.Excel.DevData;
using Excel = Microsoft.Office.Interop.Excel;

namespace CellAddresses
{
    /// <summary>
    /// One tracked cell: its id, where it is now (sheet, row, column; a deleted cell has no sheet or
    /// position) and the content captured at the last Refresh (formula/value, format, comment).
    /// </summary>
    internal sealed class CellAddress : DevReference
    {
        private static readonly string DefaultFormat = FormatOf(null);
        private readonly List<string> history = new List<string>();
        private string uid;
        private SheetRef sheet;
        private int row, column;
        private string formula = string.Empty, format = DefaultFormat, comment;
        private bool valueModified, formatModified, moved;

        public CellAddress(string uid, SheetRef sheet, int row, int column)
        {
            this.uid = uid;
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            Refresh(false);
        }

        public override DevDataType DevType { get { return DevDataType.Cell; } }
        public string Uid { get { return uid; } }
        public SheetRef Worksheet { get { return sheet; } }
        public string WorksheetName { get { return sheet == null ? string.Empty : sheet.GetName(); } }
        public int Row { get { return row; } }
        public int Column { get { return column; } }
        public bool IsDeleted { get { return sheet == null || row <= 0 || column <= 0; } }

        public string GetId() { return uid; }
        internal void SetId(string id) { uid = id; }
        public string GetSheetName() { return WorksheetName; }
        public int GetRow() { return row; }
        public int GetColumn() { return column; }
        public SheetRef GetSheet() { return sheet; }
        public SheetRef GetOwner() { return sheet; }
        public void SetRow(int value) { row = value; }
        public void SetColumn(int value) { column = value; }
        public void SetSheet(SheetRef value) { sheet = value; }
        public List<string> GetHistory() { return history; }

        // As a tag of a tracked row or column: its position follows the row's or column's.
        /// <summary>true: the cell went with its deleted row or column.</summary>
        public void SetDeletedWithRow(bool deleted) { if (deleted) row = column = 0; }
        public int GetTagRow() { return row; }
        public int GetTagColumn() { return column; }
        public void SetTagRow(int value) { row = value; }
        public void SetTagColumn(int value) { column = value; }
        public void SetTagSheet(SheetRef value) { sheet = value; }
        /// <summary>Marks the cell as moved along with its row or column.</summary>
        public void MarkMovedWithRow() { moved = true; }

        public Excel.Range GetRange() { return IsDeleted ? null : sheet.GetCell(row, column); }

        /// <summary>Puts this record's content at another range (its new place) and refreshes it from there.</summary>
        public void SetRange(Excel.Range range)
        {
            WriteTo(range, true, true);
        }

        /// <summary>Reads the content again from the sheet; with keepHistory the earlier value is remembered.</summary>
        public void Refresh(bool keepHistory)
        {
            Excel.Range range = GetRange();
            if (range == null) return;
            string newFormula = Convert.ToString(range.Formula) ?? string.Empty;
            if (keepHistory && newFormula != formula) history.Add(formula);
            formula = newFormula;
            format = FormatOf(range);
            comment = range.Comment == null ? null : range.Comment.Text();
        }

        public bool HasFormula() { return formula.StartsWith("="); }
        public bool HasFormat() { return !IsFormatDefault(); }
        public bool IsValueEmpty() { return formula.Length == 0; }
        public bool IsBlank() { return IsValueEmpty() && comment == null; }
        public bool IsEmpty() { return IsBlank() && IsFormatDefault(); }
        public bool IsFormatDefault() { return format == DefaultFormat; }
        public bool IsMovable() { return !IsDeleted && !IsEmpty(); }

        public bool PositionEquals(CellAddress other) { return WorksheetName == other.WorksheetName && row == other.row && column == other.column; }
        public bool ValueEquals(CellAddress other) { return formula == other.formula && comment == other.comment; }
        public bool FormatEquals(CellAddress other) { return format == other.format; }
        public bool IsSameAs(CellAddress other) { return PositionEquals(other) && ValueEquals(other) && FormatEquals(other); }

        public bool IsValueModified() { return valueModified; }
        public void SetValueModified(bool value) { valueModified = value; }
        public bool IsFormatModified() { return formatModified; }
        public void SetFormatModified(bool value) { formatModified = value; }
        public bool IsMoved() { return moved; }
        public void SetMoved(bool value) { moved = value; }

        /// <summary>Brings the other cell back to what this record changed (value and/or format); the rest of it stays.</summary>
        public void RevertTo(CellAddress other)
        {
            WriteTo(other.GetRange(), valueModified, formatModified);
            other.Refresh(true);
        }

        /// <summary>Copies this cell's content and format onto the other cell.</summary>
        public void CopyTo(CellAddress other)
        {
            WriteTo(other.GetRange(), true, true);
            other.Refresh(true);
        }

        /// <summary>Takes content and format from a range into this cell.</summary>
        public void CopyFrom(Excel.Range source)
        {
            Excel.Range target = GetRange();
            if (source == null || target == null) return;
            source.Copy(target);
            Refresh(true);
        }

        private void WriteTo(Excel.Range target, bool value, bool withFormat)
        {
            if (target == null) return;
            Excel.Range source = GetRange();
            if (value)
            {
                target.Formula = formula;
                if (comment == null) target.ClearComments(); else target.AddComment(comment);
            }
            if (withFormat && source != null)
            {
                source.Copy(Type.Missing);
                target.PasteSpecial(Excel.XlPasteType.xlPasteFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }
        }

        private static string FormatOf(Excel.Range range)
        {
            Excel.Font f = range == null ? new Excel.Font() : range.Font;
            return string.Join("|", f.Bold, f.Italic, f.Name, f.Size, f.Color, f.Underline, f.Strikethrough);
        }

        public override string ToString()
        {
            return string.Format("{0}!{1}{2} ({3})", WorksheetName, Reflection.FormulaRepairer.ColumnIndexToLetters(column), row, uid);
        }
    }

    /// <summary>A block of cells: rows x columns from a top-left cell of a sheet (a live block or a snapshot copy).</summary>
    internal sealed class CellSpan : IEquatable<CellSpan>
    {
        private readonly SheetRef sheet;
        private readonly int row, column, rowCount, columnCount;

        public CellSpan(SheetRef sheet, int row, int rowCount, int columnCount) : this(sheet, row, 1, rowCount, columnCount) { }

        public CellSpan(SheetRef sheet, int row, int column, int rowCount, int columnCount)
        {
            this.sheet = sheet; this.row = row; this.column = column; this.rowCount = rowCount; this.columnCount = columnCount;
        }

        public Excel.Range GetRange() { return sheet.GetCell(row, column).get_Resize(rowCount, columnCount); }

        public bool Equals(CellSpan other) { return other != null && sheet == other.sheet && row == other.row && column == other.column && rowCount == other.rowCount && columnCount == other.columnCount; }
        public override bool Equals(object obj) { return Equals(obj as CellSpan); }
        public override int GetHashCode() { return ((row * 31 + column) * 31 + rowCount) * 31 + columnCount; }
    }

    /// <summary>A cell changed on both sides: the cell of the workbook under merge and the other side's cell.</summary>
    internal sealed class CellChange
    {
        private readonly CellAddress local, remote;
        public CellChange(CellAddress local, CellAddress remote) { this.local = local; this.remote = remote; }
        public CellAddress GetAddress() { return local; }
        public CellAddress GetCell() { return local; }
        public CellAddress GetNewCell() { return local; }
        public CellAddress GetSyncedCell() { return remote; }
    }

    /// <summary>
    /// A moved cell: where it is in the workbook under merge (local) and where the other side put it
    /// (remote), with the cells already sitting at those places (occupants).
    /// </summary>
    internal sealed class CellMapping
    {
        private readonly CellAddress local, localOccupant, remote, remoteOccupant;
        private CellAddress synced;

        public CellMapping(CellAddress local, CellAddress localOccupant, CellAddress remote, CellAddress remoteOccupant)
        {
            this.local = local; this.localOccupant = localOccupant; this.remote = remote; this.remoteOccupant = remoteOccupant;
        }

        public CellAddress GetLocal() { return local; }
        public CellAddress GetRemote() { return remote; }
        public CellAddress GetLocalOccupant() { return localOccupant; }
        public CellAddress GetRemoteOccupant() { return remoteOccupant; }
        public CellAddress GetKeyCell() { return local; }
        public CellAddress GetLinkedCell() { return remote; }
        public CellAddress GetSource() { return local; }
        public CellAddress GetTarget() { return remote; }
        public CellAddress GetSyncedCell() { return synced; }
        public void SetSyncedCell(CellAddress cell) { synced = cell; }

        /// <summary>The cell now at the move's target place in the workbook under merge is the one the move would overwrite.</summary>
        public void Resolve()
        {
            local.Refresh(true);
            remote.Refresh(true);
            if (localOccupant != null) { localOccupant.Refresh(true); synced = localOccupant; }
        }
    }

    /// <summary>What one side changed against the baseline.</summary>
    internal sealed class ChangeSet
    {
        private readonly IList<CellAddress> added = new List<CellAddress>(), modified = new List<CellAddress>(),
            moved = new List<CellAddress>(), deleted = new List<CellAddress>();
        public IList<CellAddress> GetAdded() { return added; }
        public IList<CellAddress> GetModified() { return modified; }
        public IList<CellAddress> GetMoved() { return moved; }
        public IList<CellAddress> GetDeleted() { return deleted; }
        public override string ToString()
        {
            return string.Format("added {0}, modified {1}, moved {2}, deleted {3}", added.Count, modified.Count, moved.Count, deleted.Count);
        }
    }
}
