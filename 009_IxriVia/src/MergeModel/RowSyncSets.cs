using System.Collections.Generic;
using IxriVia.Merge.Excel.DevData;

namespace SyncSets
{
    /// <summary>Items found on one side of a sync, by kind; this holds the inserted ones.</summary>
    internal class SyncItemSet<TKey, TItem>
    {
        private readonly List<TItem> inserted = new List<TItem>();
        public IList<TItem> GetInserted() { return inserted; }
    }

    /// <summary>The rows (or columns) a workbook inserted, moved, deleted or reformatted against the baseline.</summary>
    internal sealed class RowChangeSet : SyncItemSet<RowReference, RowReference>
    {
        private readonly bool columns;
        private readonly List<RowReference> moved = new List<RowReference>(), deleted = new List<RowReference>(), formatted = new List<RowReference>();

        public RowChangeSet(bool columns) { this.columns = columns; }

        /// <summary>true: columns, false: rows.</summary>
        public bool IsColumns() { return columns; }
        public IList<RowReference> GetMoved() { return moved; }
        public IList<RowReference> GetDeleted() { return deleted; }
        public IList<RowReference> GetFormatted() { return formatted; }

        public override string ToString()
        {
            return string.Format("{0}: {1} inserted, {2} moved, {3} deleted, {4} formatted", columns ? "columns" : "rows",
                base.GetInserted().Count, moved.Count, deleted.Count, formatted.Count);
        }
    }
}
