/*
 * Collects cell changes in address order and builds rectangular blocks from them in two passes.
 * SplitIntoRuns walks the entries in the comparer's order and cuts them into runs of cells on one
 * sheet and row whose columns rise by exactly one. MergeStackedRuns then folds equal runs lying
 * directly beneath each other into one group, row by row. GetGroups rebuilds the groups on every
 * call and leaves the stored changes untouched.
 */
using System.Collections.Generic;
using ReferenceOrdering;

namespace RangeGrouping
{
    /// <summary>
    /// Collects cell changes and groups adjacent ones into rectangular blocks.
    /// </summary>
    internal sealed class RangeGrouper
    {
        /// <summary>
        /// Keyed by address, so at most one change is held per cell; iteration order is whatever
        /// CellReferenceComparer defines.
        /// </summary>
        private readonly SortedList<CellAddress, CellChange> changes =
            new SortedList<CellAddress, CellChange>(new CellReferenceComparer());

        public void Add2(CellChange change)
        {
            // SortedList.Add throws ArgumentException if a change for the same address is already
            // held.
            changes.Add(change.GetAddress(), change);
        }

        public List<List<CellChange>> GetGroups()
        {
            var groups = SplitIntoRuns(changes);
            MergeStackedRuns(groups);
            return groups;
        }

        private static List<List<CellChange>> SplitIntoRuns(SortedList<CellAddress, CellChange> list)
        {
            var runs = new List<List<CellChange>>();
            CellChange previous = null;
            foreach (KeyValuePair<CellAddress, CellChange> entry in list)
            {
                // A cell extends the open run only if it lies one column right of the previous
                // cell on the same sheet and row: B2 then C2 joins, B2 then D2 starts a new run.
                // With no entries, the result is an empty list.
                if (previous != null
                    && previous.GetAddress().GetSheetName() == entry.Key.GetSheetName()
                    && previous.GetAddress().GetRow() == entry.Key.GetRow()
                    && previous.GetAddress().GetColumn() == entry.Key.GetColumn() - 1)
                {
                    previous = entry.Value;
                    runs[runs.Count - 1].Add(previous);
                }
                else
                {
                    previous = entry.Value;
                    runs.Add(new List<CellChange> { previous });
                }
            }
            return runs;
        }

        /// <summary>
        /// A later run joins the current group if it has the same sheet, width and start column and
        /// begins on the row below the last one joined. For example, B2:D2 then B3:D3 becomes one group of
        /// six cells.
        /// </summary>
        private static void MergeStackedRuns(IList<List<CellChange>> groups)
        {
            for (int current = 0; current < groups.Count; current++)
            {
                // The first cell of a group never moves, so it fixes the block's start row and
                // column even after rows are appended.
                int width = groups[current].Count;
                int nextRow = groups[current][0].GetAddress().GetRow() + 1;
                for (int candidate = current + 1; candidate < groups.Count; candidate++)
                {
                    if (groups[candidate].Count == width
                        && groups[candidate][0].GetAddress().GetSheetName() == groups[current][0].GetAddress().GetSheetName()
                        && groups[candidate][0].GetAddress().GetRow() == nextRow
                        && groups[candidate][0].GetAddress().GetColumn() == groups[current][0].GetAddress().GetColumn())
                    {
                        groups[current].AddRange(groups[candidate]);
                        nextRow++;
                        groups.RemoveAt(candidate);
                        // RemoveAt shifted the following run into this index, so step back;
                        // otherwise that run would be skipped.
                        candidate--;
                    }
                }
            }
        }
    }
}
