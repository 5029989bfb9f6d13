/*
 * Merges row and column changes from the Destination workbook into the Source workbook, with
 * Settings as the common reference that both are compared against. Execute runs ProcessDifferences
 * twice, first with its flag false and then true. Each pass diffs Destination and Source against
 * Settings by row id, then applies Destination's inserts, deletes, moves and formatting to Source
 * through Excel interop. The three handles' row indexes are shared state: after each Excel edit,
 * indexes are shifted, compacted or re-read from the sheet so that later lookups by position stay
 * in step. If any pass found structural changes, tag positions are refreshed and Source's indexes
 * and sheets are copied into Settings and Destination.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using StringResources;
using Synchronization;
using SyncSets;
using Excel = Microsoft.Office.Interop.Excel;

namespace WorksheetSync
{
    /// <summary>
    /// The Source, Destination, Settings and VisitedNodes members used below are not declared here
    /// and come from SyncTaskBase.
    /// </summary>
    sealed class RowSyncJob : SyncTaskBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RowSyncJob(WorkbookHandle sheetMine, WorkbookHandle sheetTheir,
            WorkbookHandle sheetTemp)
            : base(sheetMine, sheetTheir, sheetTemp)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute()
        {
            // The operation scope wraps both passes, and Successful is set only after every step
            // has returned, so an exception leaves it unset.
            using (var operation = new ODC("Preprocessing Differences"))
            {
                bool bPerformedWork;
                // Process leafs
                using (NDC.Push("Processing leafs...", new object[0]))
                {
                    log.Info(ResourceStrings.ucqPVPIPs(73782));

                    // The first pass starts with no prior work, so it binds row tags itself
                    // whenever it finds changes.
                    bPerformedWork = ProcessDifferences(false);
                }

                // Process inner nodes
                using (NDC.Push("Processing inner nodes...", new object[0]))
                {
                    log.Info(ResourceStrings.ucqPVPIPs(73848));
                    // Passing in the first result makes this pass skip rebinding tags, and it
                    // keeps the result true if the first pass changed anything, because
                    // ProcessDifferences returns its input unchanged when it finds nothing.
                    bPerformedWork = ProcessDifferences(true, bPerformedWork);
                }

                // Only an insert, delete or move found by either pass sets the flag;
                // formatting-only changes do not reach this block.
                if (bPerformedWork)
                {
                    log.Debug(ResourceStrings.ucqPVPIPs(73892));
                    UpdateTags();

                    log.Debug(ResourceStrings.ucqPVPIPs(74000));
                    // UpdateTags writes Source tracking first, and then Source's indexes are
                    // pushed to Settings and then to Destination.
                    SyncIndexes(Settings);
                    SyncIndexes(Destination);
                }

                operation.Successful = true;
            }
        }

        // return bPerfomedWork
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessDifferences(bool processModified, bool bInitialPerformed = false)
        {
            // Returns true if this pass found any insert, move or delete on either side, and
            // otherwise the incoming flag. The processModified flag goes to every call here that
            // picks rows or columns, and FixIndexes names the same flag columns.
            log.Debug(ResourceStrings.ucqPVPIPs(74088));

            // Scan Mine
            RowChangeSet ourThemMines = CompareSheets(Destination, Settings,
                processModified);

            log.Debug(ResourceStrings.ucqPVPIPs(74134));

            // When Source has inserts, CompareSource has already compacted, recompared and re-read
            // Source's indexes before returning.
            RowChangeSet ourThems = CompareSource(processModified);

            log.InfoFormat(ResourceStrings.ucqPVPIPs(74174), ourThems, ourThemMines);

            // Only the sheets touched by Source's own inserts, moves and deletes are recorded in
            // VisitedNodes; Destination's changes add nothing.
            foreach (var modifiedRow in ourThems.GetInserted())
            {
                VisitedNodes.Add(modifiedRow.GetSheet());
            }

            foreach (var modifiedRow in ourThems.GetMoved())
            {
                VisitedNodes.Add(modifiedRow.GetSheet());
            }

            // Process all deleted
            foreach (var modifiedRow in ourThems.GetDeleted())
            {
                VisitedNodes.Add(modifiedRow.GetSheet());
            }

            // A structural change on either side enters this block. If only Source changed, just
            // the tag binding and the flag update happen here.
            if (ourThemMines.GetInserted().Count > 0 || ourThemMines.GetMoved().Count > 0 || ourThemMines.GetDeleted().Count > 0 ||
                ourThems.GetInserted().Count > 0 || ourThems.GetMoved().Count > 0 || ourThems.GetDeleted().Count > 0)
            {
                // Tags on all three indexes are bound once per Execute, because the second pass
                // skips this when the first already did work.
                if (!bInitialPerformed)
                {
                    log.Debug(ResourceStrings.ucqPVPIPs(74264));
                    Source.GetRowIndex().BindAllRowTags();

                    Destination.GetRowIndex().BindAllRowTags();
                    Settings.GetRowIndex().BindAllRowTags();
                }

                if (ourThemMines.GetInserted().Count > 0)
                {
                    log.InfoFormat(ResourceStrings.ucqPVPIPs(74342), ourThemMines.GetInserted().Count);

                    // InsertRows also reads Source's insert count to place rows that have no
                    // following existing row.
                    InsertRows(ourThems, ourThemMines);

                    log.Debug(ResourceStrings.ucqPVPIPs(74426));

                    // After the Excel inserts, Destination is compacted and its marks cleared,
                    // then compared again so the delete and move checks below use a fresh set.
                    // Rows still absent from Settings, including those just inserted, stay in the
                    // inserted and formatted lists.
                    CompactIndexes(Destination, ourThemMines);

                    Destination.GetRowIndex().ClearRowMarks(processModified);

                    ourThemMines = CompareSheets(Destination, Settings,
                        processModified);
                }

                if (ourThemMines.GetDeleted().Count > 0)
                {
                    log.InfoFormat(ResourceStrings.ucqPVPIPs(74572), ourThemMines.GetDeleted().Count);

                    DeleteRows(ourThemMines);
                }

                // Destination's moves are replayed only when Source has no moves of its own in
                // this pass; otherwise they are skipped.
                if (ourThemMines.GetMoved().Count > 0 && ourThems.GetMoved().Count <= 0)
                {
                    log.InfoFormat(ResourceStrings.ucqPVPIPs(74660), ourThemMines.GetMoved().Count);
                    MoveRows(ourThemMines);
                }

                bInitialPerformed = true;
            }

            // Formatting is copied even when no structural change was found. After an insert, the
            // formatted list comes from the recompare and includes the new rows, so they pick up
            // Destination's formats.
            if (ourThemMines.GetFormatted().Count > 0)
            {
                log.InfoFormat(ResourceStrings.ucqPVPIPs(74728), ourThemMines.GetFormatted().Count);
                CopyFormatting(ourThemMines);
            }

            return bInitialPerformed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static RowChangeSet CompareSheets(WorkbookHandle sheetTheirTemp, WorkbookHandle sheetMineTemp,
           bool processModified)
        {
            // Only the first handle's rows are walked, so a row that is absent there is never
            // reported; a deletion shows up only through the row's own IsDeleted flag.
            var ourThem = new RowChangeSet(processModified);
            foreach (var rowMine in sheetTheirTemp.GetRowIndex().GetRowsOrColumns(processModified))
            {
                // Rows with no sheet, on sheets excluded from merge, or outside their sheet's used
                // range are ignored.
                if (rowMine.GetSheet() != null && !rowMine.GetSheet().IsExcludedFromMerge() && rowMine.GetSheet().IsInUsedRange(rowMine))
                {
                    var rowOriginal = sheetMineTemp.GetRowIndex().GetById<RowReference>(rowMine.GetId());

                    // An id missing from the reference handle means an insert, and new rows also
                    // join the formatted list so that their format is copied.
                    if (rowOriginal == null)
                    {
                        // rowMine is inserted
                        ourThem.GetInserted().Add(rowMine);
                        ourThem.GetFormatted().Add(rowMine);

                        rowMine.SetFormatDirty(true);
                    }
                    else if (rowMine.IsDeleted)
                    {
                        // rowMine is deleted
                        ourThem.GetDeleted().Add(rowMine);

                        rowMine.SetFormatDirty(true);
                    }
                    else
                    {
                        // A row that kept its id can be both moved and formatted; each check adds
                        // it to its own list and sets its own flag.
                        if (rowMine.PositionEquals(rowOriginal) == false)
                        {
                            // rowOriginal != rowMine so dirty it
                            ourThem.GetMoved().Add(rowMine);
                            rowMine.SetMoved(true);
                        }

                        if (rowMine.FormatEquals(rowOriginal) == false)
                        {
                            // rowOriginal != rowMine so dirty it
                            ourThem.GetFormatted().Add(rowMine);

                            rowMine.SetFormatDirty(true);
                        }
                    }
                }
            }

            return ourThem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private RowChangeSet CompareSource(bool processModified)
        {
            RowChangeSet ourThems = CompareSheets(Source, Settings,
                        processModified);

            // Compaction lowers the index of each Source row below an insert, so the recompare
            // measures positions without the inserts. FixIndexes afterwards restores indexes from
            // the sheet's real positions.
            if (ourThems.GetInserted().Count > 0)
            {
                log.Debug(ResourceStrings.ucqPVPIPs(74798));

                CompactIndexes(Source, ourThems);

                ourThems = CompareSheets(Source, Settings, processModified);

                FixIndexes(processModified);
            }

            return ourThems;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InsertRows(RowChangeSet whatTheirInserted, RowChangeSet myInserted)
        {
            // Each Destination insert is placed in Source before the first row that follows it in
            // Destination and still exists in Source.
            foreach (var toInsert in myInserted.GetInserted())
            {
                var myRowDown = FindNextExisting(toInsert);
                if (myRowDown != null)
                {
                    // When there is a following row, an Excel row is inserted only if that row
                    // lies in its sheet's used range or the new row carries tags.
                    if (myRowDown.GetSheet().IsInUsedRange(myRowDown) || myRowDown.GetSheet().IsInUsedRange(myRowDown) ||
                        toInsert.GetTags().Count > 0)
                    {
                        // Cut appropriate row if exists next to it and insert it!
                        log.DebugFormat(ResourceStrings.ucqPVPIPs(74912), toInsert);

                        // Excel shifts the existing row down by one, but myRowDown's tracked index
                        // still holds the old value here, so the new reference takes that slot.
                        myRowDown.GetEntireRange().Insert(Missing.Value);

                        var newRow = RowReference.Create(toInsert.GetId(), myRowDown.GetSheet(),
                            myRowDown.GetIndex(), myRowDown.IsColumn());

                        // The freshly inserted row is cleared, and its formatting arrives later
                        // from CopyFormatting.
                        newRow.GetEntireRange().Clear();

                        // Shifting happens before AddRow so the new reference is not pushed down
                        // with the rows below it. For example, an insert at 7 moves tracked rows 7
                        // and 8 to 8 and 9, and the new row is then added at 7.
                        ShiftIndexesDown(myRowDown.GetSheet(), myRowDown);

                        Source.GetRowIndex().AddRow(newRow);
                    }
                }
                else
                {
                    // With no following row, nothing is inserted in Excel. A tracking entry alone
                    // is created, and only for rows that carry tags.
                    if (toInsert.GetTags().Count > 0)
                    {
                        log.DebugFormat(ResourceStrings.ucqPVPIPs(74982), toInsert);

                        // The index is offset by the number of Source inserts in this pass: with 2
                        // Source inserts and the row at 10 in Destination, the entry is created at
                        // 12.
                        var index = whatTheirInserted.GetInserted().Count + toInsert.GetIndex();

                        var newRow = RowReference.Create(toInsert.GetId(), toInsert.GetSheet().GetCounterpartSheet(), index, toInsert.IsColumn());
                        Source.GetRowIndex().AddRow(newRow);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteRows(RowChangeSet directions)
        {
            foreach (var toDelete in directions.GetDeleted())
            {
                // Each deletion is looked up by id in Source, and rows already missing or flagged
                // deleted are skipped, so a row is not deleted twice.
                var mine = Source.GetRowIndex().GetById<RowReference>(toDelete.GetId());
                if (mine != null && !mine.IsDeleted)
                {
                    log.DebugFormat(ResourceStrings.ucqPVPIPs(75096), toDelete);

                    // Excel removes the row and shifts the rows below it up, and every tag on the
                    // row is then marked as deleted with it.
                    mine.GetEntireRange().Delete(Missing.Value);
                    // Set System Index to 0
                    mine.SetIndex(0);

                    foreach (var tagRow in mine.GetTags())
                    {
                        tagRow.SetDeletedWithRow(true);
                    }
                }
            }

            // Once all the deletes are done, every remaining Source index is re-read from Excel,
            // which accounts for the upward shifts.
            FixIndexes(directions.IsColumns());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CopyFormatting(RowChangeSet directions)
        {
            // Height, width and font properties are copied from the Destination row to the Source
            // row with the same id; missing or deleted Source rows are skipped.
            foreach (var rowChange in directions.GetFormatted())
            {
                var mine = Source.GetRowIndex().GetById<RowReference>(rowChange.GetId());
                if (mine != null && !mine.IsDeleted)
                {
                    mine.GetEntireRange().RowHeight = rowChange.GetEntireRange().RowHeight;
                    mine.GetEntireRange().ColumnWidth = rowChange.GetEntireRange().ColumnWidth;
                    mine.GetEntireRange().Font.Background = rowChange.GetEntireRange().Font.Background;
                    mine.GetEntireRange().Font.Bold = rowChange.GetEntireRange().Font.Bold;
                    mine.GetEntireRange().Font.Color = rowChange.GetEntireRange().Font.Color;
                    mine.GetEntireRange().Font.FontStyle = rowChange.GetEntireRange().Font.FontStyle;
                    mine.GetEntireRange().Font.Italic = rowChange.GetEntireRange().Font.Italic;
                    mine.GetEntireRange().Font.Name = rowChange.GetEntireRange().Font.Name;
                    mine.GetEntireRange().Font.OutlineFont = rowChange.GetEntireRange().Font.OutlineFont;
                    mine.GetEntireRange().Font.Shadow = rowChange.GetEntireRange().Font.Shadow;
                    mine.GetEntireRange().Font.Size = rowChange.GetEntireRange().Font.Size;
                    mine.GetEntireRange().Font.Strikethrough = rowChange.GetEntireRange().Font.Strikethrough;
                    mine.GetEntireRange().Font.Subscript = rowChange.GetEntireRange().Font.Subscript;
                    mine.GetEntireRange().Font.Underline = rowChange.GetEntireRange().Font.Underline;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MoveRows(RowChangeSet directions)
        {
            log.DebugFormat(ResourceStrings.ucqPVPIPs(75152), directions.GetMoved().Count);

            // Each pair maps a moved Source row to the Source row it must end up directly above.
            Dictionary<RowReference, RowReference> movedPairs = FindMovedPairs(directions);

            if (movedPairs.Count > 0)
            {
                // loopBreaker caps the loop at twice the number of pairs. Pairs are never removed,
                // and the loop ends only when no pair is more than one position apart.
                var loopBreaker = 0;
                var movedRowsColumns = new List<RowReference>();
                RowReference toRow;

                // FindLargestMove fills movedRowsColumns with the block to move and sets toRow to
                // the block's target.
                FindLargestMove(movedPairs, movedRowsColumns, out toRow);

                while (movedRowsColumns.Count > 0 && loopBreaker < movedPairs.Count * 2)
                {
                    log.DebugFormat(ResourceStrings.ucqPVPIPs(75270), movedRowsColumns.Count, movedRowsColumns[0], toRow);

                    // The block is cut from its first row onward and pasted by inserting before
                    // toRow. For example, row 10 moved above row 3 lands at 3 and pushes the
                    // target to 4, so their distance becomes 1 and the pair is no longer picked.
                    movedRowsColumns[0].GetBlockRange(movedRowsColumns.Count).Cut(Missing.Value);

                    toRow.GetEntireRange().Insert(Missing.Value);

                    foreach (var rowColumn in movedRowsColumns)
                    {
                        // When a row came from a different sheet, the row at the block's first
                        // index on the old sheet is deleted and the reference is moved to the
                        // target sheet.
                        if (rowColumn.GetSheet() != toRow.GetSheet())
                        {
                            ((Excel.Range)((Excel._Worksheet)rowColumn.GetSheet().GetExcelSheet()).Rows[movedRowsColumns[0].GetIndex(), Missing.Value]).Delete(Missing.Value);
                            rowColumn.MoveToSheet(toRow.GetSheet());
                        }
                    }

                    // Setting the correct indexes
                    FixIndexes(directions.IsColumns());

                    // Indexes are re-read from Excel before the next pick, because the cut and
                    // insert shifted every row between the two positions.
                    FindLargestMove(movedPairs, movedRowsColumns, out toRow);
                    loopBreaker++;
                }

                // Reaching the cap is only logged as a warning; the method returns normally.
                if (loopBreaker >= movedPairs.Count * 2)
                {
                    log.WarnFormat(ResourceStrings.ucqPVPIPs(75398), movedPairs.Count);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<RowReference, RowReference> FindMovedPairs(RowChangeSet directions)
        {
            Dictionary<RowReference, RowReference> movedPairs = new Dictionary<RowReference, RowReference>();
            foreach (var movedRowColumn in directions.GetMoved())
            {
                // A move is dropped if its Source row is missing or deleted, or if its Destination
                // row has no existing follower in Source. Dictionary.Add throws if the same Source
                // row would be added twice.
                var mine = Source.GetRowIndex().GetById<RowReference>(movedRowColumn.GetId());

                if (mine != null && !mine.IsDeleted)
                {
                    var toRow = FindNextExisting(movedRowColumn);
                    if (toRow != null && !toRow.IsDeleted)
                    {
                        movedPairs.Add(mine, toRow);
                    }
                }
            }

            return movedPairs;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FindLargestMove(IEnumerable<KeyValuePair<RowReference, RowReference>> movedPairs, List<RowReference> myMovedRowsColumns, out RowReference toRow)
        {
            myMovedRowsColumns.Clear();
            toRow = null;

            // greatest starts at 1, so pairs zero or one position apart are never chosen, and on
            // ties the first pair found with the largest distance is kept.
            var greatest = 1;
            foreach (var movedPair in movedPairs)
            {
                var pagesBetween = Math.Abs(movedPair.Key.GetIndex() - movedPair.Value.GetIndex());
                if (greatest < pagesBetween)
                {
                    greatest = pagesBetween;
                    myMovedRowsColumns.Clear();

                    myMovedRowsColumns.Add(movedPair.Key);
                    toRow = movedPair.Value;

                    continue;
                }
            }

            if (myMovedRowsColumns.Count > 0)
            {
                // The block grows upward. A pair's row is prepended when its target is the block's
                // current first row and it sits directly above that row, and the scan repeats
                // until a full pass adds nothing.
                bool bFound = true;
                while (bFound)
                {
                    bFound = false;
                    foreach (var movedPair in movedPairs)
                    {
                        if (movedPair.Value == myMovedRowsColumns[0] && movedPair.Key.GetIndex() == myMovedRowsColumns[0].GetIndex() - 1)
                        {
                            bFound = true;
                            myMovedRowsColumns.Insert(0, movedPair.Key);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private RowReference FindNextExisting(RowReference movedRowColumn)
        {
            RowReference found = null;
            // The search starts one position below the moved row's place in Destination, on the
            // same sheet key and axis.
            int searchIndex = movedRowColumn.GetIndex() + 1;
            while (found == null)
            {
                var destinationRowColumn = Destination.GetRowIndex().FindRowAt(movedRowColumn.GetSheetKey(), searchIndex, movedRowColumn.IsColumn());
                // A gap in Destination's index ends the search with null, even if more rows exist
                // further down.
                if (destinationRowColumn == null)
                {
                    break;
                }
                found = Source.GetRowIndex().GetById<RowReference>(destinationRowColumn.GetId());

                // Destination rows that are missing or deleted in Source are skipped, and the
                // search moves on to the next position.
                found = found != null && found.IsDeleted == true ? null : found;
                searchIndex++;
            }
            return found;
        }

        /// <summary>
        /// Fixing the indexes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FixIndexes(bool columns)
        {
            // Indexes are taken from the live Excel range, the row number for rows and the column
            // number for columns, and deleted entries are left unchanged.
            foreach (var row in Source.GetRowIndex().GetRowsOrColumns(columns))
            {
                if (!row.IsDeleted)
                {
                    try
                    {
                        row.SetIndex(columns ? row.GetEntireRange().Column : row.GetEntireRange().Row);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one entry is logged and the loop continues, so that entry
                        // keeps its old index.
                        log.Warn(string.Format("Error changing index to section ({0}) of row ({1})", columns ? ResourceStrings.ucqPVPIPs(75600) : ResourceStrings.ucqPVPIPs(75588), row), ex);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShiftIndexesDown(SheetRef sheet, RowReference insertedAt)
        {
            // Every Source row on the same sheet at or after the insertion point moves down by
            // one, including the row that was at that point.
            int index = insertedAt.GetIndex();
            foreach (var row in Source.GetRowIndex().GetRowsOrColumns(insertedAt.IsColumn()))
            {
                if (row.GetSheet() == sheet && row.GetIndex() >= index)
                {
                    row.SetIndex(row.GetIndex() + 1);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CompactIndexes(WorkbookHandle sheetTemp, RowChangeSet whatTheirInserted)
        {
            // Inserts are handled in list order, and each one lowers the indexes after it, so a
            // later insert's own index may already be lowered. With inserts at 3 and 5, the first
            // lowers the second to 4, which then lowers the rows with an index over 4.
            foreach (var inserted in whatTheirInserted.GetInserted())
            {
                // Only inserts that fall inside the baseline sheet's used range are compacted.
                if (inserted.GetSheet().GetBaselineSheet().IsInUsedRange(inserted))
                {
                    foreach (var row in sheetTemp.GetRowIndex().GetRowsOrColumns(inserted.IsColumn()))
                    {
                        // Rows on other sheets are left alone, and so is the inserted row itself,
                        // since its index is equal rather than greater.
                        if (row.GetSheet() == inserted.GetSheet() && row.GetIndex() > inserted.GetIndex())
                        {
                            row.SetIndex(row.GetIndex() - 1);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateTags()
        {
            foreach (var row in Source.GetRowIndex().GetRows())
            {
                // Only the first tag is compared with the row's index. When it differs, every tag
                // on the row receives the row's current index and sheet.
                if (row.GetTags().Count > 0 &&
                    row.GetTags()[0].GetTagRow() != row.GetIndex())
                {
                    foreach (var tag in row.GetTags())
                    {
                        tag.SetTagRow(row.GetIndex());
                        tag.SetTagSheet(row.GetSheet());
                    }
                }
            }

            foreach (var column in Source.GetRowIndex().GetColumns())
            {
                // Columns follow the same rule, checking the tag column instead of the tag row.
                if (column.GetTags().Count > 0 && column.GetTags()[0].GetTagColumn() != column.GetIndex())
                {
                    foreach (var tag in column.GetTags())
                    {
                        tag.SetTagColumn(column.GetIndex());
                        tag.SetTagSheet(column.GetSheet());
                    }
                }
            }

            // The updated tags are persisted by writing Source's tracking.
            Source.GetRowIndex().WriteTracking();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SyncIndexes(WorkbookHandle temp)
        {
            // Each Source row's index and sheet are copied onto the row with the same id in the
            // given handle, and rows with no match are skipped.
            foreach (var row in Source.GetRowIndex().GetRows())
            {
                var myRow = temp.GetRowIndex().GetById<RowReference>(row.GetId());
                if (myRow != null)
                {
                    var dirty = false;
                    if (row.GetIndex() != myRow.GetIndex())
                    {
                        myRow.SetIndex(row.GetIndex());
                        dirty = true;
                    }

                    if (myRow.GetSheetKey() != row.GetSheetKey())
                    {
                        // The sheet is looked up by key in the target handle rather than taken
                        // from Source, so the row points at that handle's own sheet.
                        myRow.SetSheet(temp.GetSheetByKey(row.GetSheetKey()));
                        dirty = true;
                    }

                    // Tags are touched only when the index or sheet changed; they are then marked
                    // as moved and given the new position.
                    if (dirty)
                    {
                        foreach (var tag in myRow.GetTags())
                        {
                            tag.MarkMovedWithRow();
                            tag.SetTagRow(row.GetIndex());
                            tag.SetTagSheet(myRow.GetSheet());
                        }
                    }
                }
            }

            foreach (var column in Source.GetRowIndex().GetColumns())
            {
                // Columns go through the same steps, setting the tag column instead of the tag
                // row.
                var myColumn = temp.GetRowIndex().GetById<RowReference>(column.GetId());
                if (myColumn != null)
                {
                    var dirty = false;
                    if (column.GetIndex() != myColumn.GetIndex())
                    {
                        myColumn.SetIndex(column.GetIndex());
                        dirty = true;
                    }

                    if (myColumn.GetSheetKey() != column.GetSheetKey())
                    {
                        myColumn.SetSheet(temp.GetSheetByKey(column.GetSheetKey()));
                        dirty = true;
                    }

                    if (dirty)
                    {
                        foreach (var tag in myColumn.GetTags())
                        {
                            tag.MarkMovedWithRow();
                            tag.SetTagColumn(column.GetIndex());
                            tag.SetTagSheet(myColumn.GetSheet());
                        }
                    }
                }
            }

            // Tracking for the handle is written once, after both the row and column loops.
            temp.GetRowIndex().WriteTracking();
        }
    }
}
