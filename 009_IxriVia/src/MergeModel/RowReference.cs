using System;
using System.Collections.Generic;
using System.Linq;

namespace IxriVia.Merge.Excel.DevData
{
    /// <summary>A tracked whole row or column of a sheet (index 0 or less: deleted).</summary>
    internal abstract class RowReference : DevReference
    {
        private readonly string uid;
        private SheetRef sheet;
        private int index;
        private bool formatDirty, moved;
        /// <summary>The tracked cells of this row or column (null: not read yet).</summary>
        private List<CellAddress> tags;

        protected RowReference(string uid, SheetRef sheet, int index)
        {
            this.uid = uid;
            this.sheet = sheet;
            this.index = index;
        }

        public abstract bool IsColumnRange { get; }
        public override DevDataType DevType { get { return IsColumnRange ? DevDataType.Column : DevDataType.Row; } }
        public string Uid { get { return uid; } }
        public int Index { get { return index; } }
        public SheetRef Worksheet { get { return sheet; } }
        public bool IsDeleted { get { return sheet == null || index <= 0; } }

        /// <summary>The whole row or column as a range.</summary>
        public global::Microsoft.Office.Interop.Excel.Range GetRange()
        {
            global::Microsoft.Office.Interop.Excel.Range cell = sheet.GetCell(IsColumnRange ? 1 : index, IsColumnRange ? index : 1);
            return IsColumnRange ? cell.EntireColumn : cell.EntireRow;
        }

        public SheetRef GetSheet() { return sheet; }
        public string GetId() { return uid; }
        public int GetIndex() { return index; }
        public bool IsColumn() { return IsColumnRange; }
        /// <summary>The sheet's key (its name), the same in every version of the workbook.</summary>
        public string GetSheetKey() { return sheet == null ? null : sheet.GetName(); }
        public global::Microsoft.Office.Interop.Excel.Range GetEntireRange() { return GetRange(); }
        /// <summary>This and the next rows (or columns), count of them in all.</summary>
        public global::Microsoft.Office.Interop.Excel.Range GetBlockRange(int count)
        {
            return IsColumnRange ? GetRange().get_Resize(null, count) : GetRange().get_Resize(count, null);
        }
        public void SetIndex(int value) { index = value; }
        public void MoveToSheet(SheetRef value) { sheet = value; }
        public void SetSheet(SheetRef value) { sheet = value; }
        public void SetFormatDirty(bool value) { formatDirty = value; }
        public void SetMoved(bool value) { moved = value; }
        internal bool IsFormatDirty { get { return formatDirty; } }
        internal bool IsMoved { get { return moved; } }
        /// <summary>Same place: same sheet and index.</summary>
        public bool PositionEquals(RowReference other) { return GetSheetKey() == other.GetSheetKey() && index == other.index; }
        /// <summary>Same format: height of a row, width of a column.</summary>
        public bool FormatEquals(RowReference other)
        {
            global::Microsoft.Office.Interop.Excel.Range mine = GetRange(), theirs = other.GetRange();
            return IsColumnRange ? mine.ColumnWidth == theirs.ColumnWidth : mine.RowHeight == theirs.RowHeight;
        }

        /// <summary>The tracked cells that sit in this row or column (read once, then kept as its own).</summary>
        public IList<CellAddress> GetTags()
        {
            if (tags == null) BindTags();
            return tags;
        }

        /// <summary>Takes the tracked cells now in this row or column as its own.</summary>
        internal void BindTags()
        {
            tags = IsDeleted ? new List<CellAddress>() : sheet.GetOwner().GetCatalog().GetItems()
                .Where(c => !c.IsDeleted && c.GetSheet() == sheet && (IsColumnRange ? c.GetColumn() : c.GetRow()) == index).ToList();
        }

        /// <summary>A new tracked row or column (with no cells yet).</summary>
        public static RowReference Create(string uid, SheetRef sheet, int index, bool isColumn)
        {
            RowReference created = isColumn ? (RowReference)new ColumnRange(uid, sheet, index) : new RowRange(uid, sheet, index);
            created.tags = new List<CellAddress>();
            return created;
        }

        public override string ToString() { return string.Format("{0}!{1}{2} ({3})", sheet == null ? string.Empty : sheet.GetName(), IsColumnRange ? "column " : "row ", index, uid); }
    }

    internal sealed class RowRange : RowReference
    {
        public RowRange(string uid, SheetRef sheet, int row) : base(uid, sheet, row) { }
        public override bool IsColumnRange { get { return false; } }
    }

    internal sealed class ColumnRange : RowReference
    {
        public ColumnRange(string uid, SheetRef sheet, int column) : base(uid, sheet, column) { }
        public override bool IsColumnRange { get { return true; } }
    }
}

namespace Identity
{
    /// <summary>Hands out ids for newly tracked cells (and stores how far it got on Refresh).</summary>
    internal interface IStatusProvider
    {
        string GetNewId(bool incrementRowPosition);
        void Refresh();
    }
}
