using System.Collections.Generic;
using IxriVia.Merge.Excel.DevData;

namespace wnTafxPHHtC10cbfJ2G
{
    /// <summary>Items found on one side of a sync, by kind; this holds the inserted ones.</summary>
    internal class SyncItemSet<TKey, TItem>
    {
        private readonly List<TItem> inserted = new List<TItem>();
        public IList<TItem> x8ePBoJ7j() { return inserted; }
    }

    /// <summary>The rows (or columns) a workbook inserted, moved, deleted or reformatted against the baseline.</summary>
    internal sealed class JiFSkxPceZJQCFyLj2l : SyncItemSet<RowReference, RowReference>
    {
        private readonly bool columns;
        private readonly List<RowReference> moved = new List<RowReference>(), deleted = new List<RowReference>(), formatted = new List<RowReference>();

        public JiFSkxPceZJQCFyLj2l(bool columns) { this.columns = columns; }

        /// <summary>true: columns, false: rows.</summary>
        public new bool x8ePBoJ7j() { return columns; }
        public IList<RowReference> mh() { return moved; }
        public IList<RowReference> lt() { return deleted; }
        public IList<RowReference> lu() { return formatted; }

        public override string ToString()
        {
            return string.Format("{0}: {1} inserted, {2} moved, {3} deleted, {4} formatted", columns ? "columns" : "rows",
                base.x8ePBoJ7j().Count, moved.Count, deleted.Count, formatted.Count);
        }
    }
}
