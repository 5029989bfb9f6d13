using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using StringResources;
using Synchronization;
using wnTafxPHHtC10cbfJ2G;
using Excel = Microsoft.Office.Interop.Excel;

namespace WorksheetSync
{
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
            using (var operation = new ODC("Preprocessing Differences"))
            {
                bool bPerformedWork;
                // Process leafs
                using (NDC.Push("Processing leafs...", new object[0]))
                {
                    log.Info(ResourceStrings.ucqPVPIPs(73782));

                    bPerformedWork = ProcessDifferences(false);
                }

                // Process inner nodes
                using (NDC.Push("Processing inner nodes...", new object[0]))
                {
                    log.Info(ResourceStrings.ucqPVPIPs(73848));
                    // The first pass's result is handed in so the one-time step at 100 runs at
                    // most once across both passes. The result is true if either pass did work.
                    bPerformedWork = ProcessDifferences(true, bPerformedWork);
                }

                // Tags and the other copies are only realigned when a pass changed something.
                // UpdateTags runs first so the sync copies tags that already match the new
                // indexes.
                if (bPerformedWork)
                {
                    log.Debug(ResourceStrings.ucqPVPIPs(73892));
                    UpdateTags();

                    log.Debug(ResourceStrings.ucqPVPIPs(74000));
                    SyncIndexes(Settings);
                    SyncIndexes(Destination);
                }

                // Only reached without an exception, so a failed step leaves the operation
                // unmarked.
                operation.Successful = true;
            }
        }

        // return bPerfomedWork
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessDifferences(bool processModified, bool bInitialPerformed = false)
        {
            log.Debug(ResourceStrings.ucqPVPIPs(74088));

            // Scan Mine
            JiFSkxPceZJQCFyLj2l ourThemMines = CompareSheets(Destination, Settings,
                processModified);

            log.Debug(ResourceStrings.ucqPVPIPs(74134));

            JiFSkxPceZJQCFyLj2l ourThems = CompareSource(processModified);

            log.InfoFormat(ResourceStrings.ucqPVPIPs(74174), ourThems, ourThemMines);

            foreach (var modifiedRow in ((SyncItemSet<RowReference, RowReference>)ourThems).x8ePBoJ7j())
            {
                VisitedNodes.Add(modifiedRow.ThvDHDOQG());
            }

            foreach (var modifiedRow in ourThems.mh())
            {
                VisitedNodes.Add(modifiedRow.ThvDHDOQG());
            }

            // Process all deleted
            foreach (var modifiedRow in ourThems.lt())
            {
                VisitedNodes.Add(modifiedRow.ThvDHDOQG());
            }

            // Only structural changes on either side enter this block. Formatting-only differences
            // are handled after it at 138.
            if (((SyncItemSet<RowReference, RowReference>)ourThemMines).x8ePBoJ7j().Count > 0 || ourThemMines.mh().Count > 0 || ourThemMines.lt().Count > 0 ||
                ((SyncItemSet<RowReference, RowReference>)ourThems).x8ePBoJ7j().Count > 0 || ourThems.mh().Count > 0 || ourThems.lt().Count > 0)
            {
                if (!bInitialPerformed)
                {
                    log.Debug(ResourceStrings.ucqPVPIPs(74264));
                    Source.uTFexeKlV().uTFexeKlV();

                    Destination.uTFexeKlV().uTFexeKlV();
                    Settings.uTFexeKlV().uTFexeKlV();
                }

                if (((SyncItemSet<RowReference, RowReference>)ourThemMines).x8ePBoJ7j().Count > 0)
                {
                    log.InfoFormat(ResourceStrings.ucqPVPIPs(74342), ((SyncItemSet<RowReference, RowReference>)ourThemMines).x8ePBoJ7j().Count);

                    InsertRows(ourThems, ourThemMines);

                    log.Debug(ResourceStrings.ucqPVPIPs(74426));

                    // After inserting, indexes are compacted and the comparison is redone, so the
                    // deletes and moves below work on the state after the inserts.
                    CompactIndexes(Destination, ourThemMines);

                    Destination.uTFexeKlV().DlObwIqpQ(processModified);

                    ourThemMines = CompareSheets(Destination, Settings,
                        processModified);
                }

                if (ourThemMines.lt().Count > 0)
                {
                    log.InfoFormat(ResourceStrings.ucqPVPIPs(74572), ourThemMines.lt().Count);

                    DeleteRows(ourThemMines);
                }

                // Local moves are applied only when the other side reports no moves of its own.
                if (ourThemMines.mh().Count > 0 && ourThems.mh().Count <= 0)
                {
                    log.InfoFormat(ResourceStrings.ucqPVPIPs(74660), ourThemMines.mh().Count);
                    MoveRows(ourThemMines);
                }

                bInitialPerformed = true;
            }

            // Runs even when the block above was skipped, so formatting changes apply without any
            // structural change.
            if (ourThemMines.lu().Count > 0)
            {
                log.InfoFormat(ResourceStrings.ucqPVPIPs(74728), ourThemMines.lu().Count);
                CopyFormatting(ourThemMines);
            }

            return bInitialPerformed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static JiFSkxPceZJQCFyLj2l CompareSheets(WorkbookHandle sheetTheirTemp, WorkbookHandle sheetMineTemp,
           bool processModified)
        {
            // One row can land in several lists. An inserted row is also added to the list at 162,
            // and a matched row can be both moved and reformatted.
            var ourThem = new JiFSkxPceZJQCFyLj2l(processModified);
            foreach (var rowMine in sheetTheirTemp.uTFexeKlV().mv6QK0FAM(processModified))
            {
                // Rows without a sheet, or rejected by the two checks on their sheet, are not
                // compared at all.
                if (rowMine.ThvDHDOQG() != null && !rowMine.ThvDHDOQG().ln() && rowMine.ThvDHDOQG().lo(rowMine))
                {
                    var rowOriginal = sheetMineTemp.uTFexeKlV().oU8m8LUUi<RowReference>(rowMine.NgLv68MS9());

                    if (rowOriginal == null)
                    {
                        // rowMine is inserted
                        ((SyncItemSet<RowReference, RowReference>)ourThem).x8ePBoJ7j().Add(rowMine);
                        ourThem.lu().Add(rowMine);

                        rowMine.esxAqgu7Z(true);
                    }
                    else if (rowMine.IsDeleted)
                    {
                        // rowMine is deleted
                        ourThem.lt().Add(rowMine);

                        rowMine.esxAqgu7Z(true);
                    }
                    else
                    {
                        if (rowMine.HIgPpV5aa(rowOriginal) == false)
                        {
                            // rowOriginal != rowMine so dirty it
                            ourThem.mh().Add(rowMine);
                            rowMine.rnGOMDkNV(true);
                        }

                        if (rowMine.bHHD1Pi7R(rowOriginal) == false)
                        {
                            // rowOriginal != rowMine so dirty it
                            ourThem.lu().Add(rowMine);

                            rowMine.esxAqgu7Z(true);
                        }
                    }
                }
            }

            return ourThem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private JiFSkxPceZJQCFyLj2l CompareSource(bool processModified)
        {
            JiFSkxPceZJQCFyLj2l ourThems = CompareSheets(Source, Settings,
                        processModified);

            // When the source has inserts, its indexes are compacted and it is compared again, so
            // the returned set reflects the compacted positions. Indexes are then re-read from
            // Excel.
            if (((SyncItemSet<RowReference, RowReference>)ourThems).x8ePBoJ7j().Count > 0)
            {
                log.Debug(ResourceStrings.ucqPVPIPs(74798));

                CompactIndexes(Source, ourThems);

                ourThems = CompareSheets(Source, Settings, processModified);

                FixIndexes(processModified);
            }

            return ourThems;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InsertRows(JiFSkxPceZJQCFyLj2l whatTheirInserted, JiFSkxPceZJQCFyLj2l myInserted)
        {
            foreach (var toInsert in ((SyncItemSet<RowReference, RowReference>)myInserted).x8ePBoJ7j())
            {
                var myRowDown = FindNextExisting(toInsert);
                if (myRowDown != null)
                {
                    if (myRowDown.ThvDHDOQG().lo(myRowDown) || myRowDown.ThvDHDOQG().lo(myRowDown) ||
                        toInsert.BsuxhsLMk().Count > 0)
                    {
                        // Cut appropriate row if exists next to it and insert it!
                        log.DebugFormat(ResourceStrings.ucqPVPIPs(74912), toInsert);

                        // The sheet row is inserted first, so the new reference created next takes
                        // the freed position. Indexes at or below it are then shifted one down.
                        myRowDown.vqsLiYyP4().Insert(Missing.Value);

                        var newRow = RowReference.eBJo595wG(toInsert.NgLv68MS9(), myRowDown.ThvDHDOQG(),
                            myRowDown.LNNRVFYSx(), myRowDown.Ig5I6FPuI());

                        newRow.vqsLiYyP4().Clear();

                        ShiftIndexesDown(myRowDown.ThvDHDOQG(), myRowDown);

                        Source.uTFexeKlV().MckUAZaDn(newRow);
                    }
                }
                else
                {
                    if (toInsert.BsuxhsLMk().Count > 0)
                    {
                        log.DebugFormat(ResourceStrings.ucqPVPIPs(74982), toInsert);

                        // With no existing row below, the position is offset by the count of the
                        // other side's inserts. For example, 2 inserts and an index of 5 give 7.
                        var index = ((SyncItemSet<RowReference, RowReference>)whatTheirInserted).x8ePBoJ7j().Count + toInsert.LNNRVFYSx();

                        var newRow = RowReference.eBJo595wG(toInsert.NgLv68MS9(), toInsert.ThvDHDOQG().b8E3nWWAc(), index, toInsert.Ig5I6FPuI());
                        Source.uTFexeKlV().MckUAZaDn(newRow);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteRows(JiFSkxPceZJQCFyLj2l directions)
        {
            foreach (var toDelete in directions.lt())
            {
                var mine = Source.uTFexeKlV().oU8m8LUUi<RowReference>(toDelete.NgLv68MS9());
                if (mine != null && !mine.IsDeleted)
                {
                    log.DebugFormat(ResourceStrings.ucqPVPIPs(75096), toDelete);

                    mine.vqsLiYyP4().Delete(Missing.Value);
                    // Set System Index to 0
                    mine.pTrebG6ke(0);

                    foreach (var tagRow in mine.BsuxhsLMk())
                    {
                        tagRow.v6AnCAMeM(true);
                    }
                }
            }

            // After deletes, every live row's index is re-read from Excel, because the deleted
            // rows shifted the ones below.
            FixIndexes(directions.x8ePBoJ7j());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CopyFormatting(JiFSkxPceZJQCFyLj2l directions)
        {
            foreach (var rowChange in directions.lu())
            {
                var mine = Source.uTFexeKlV().oU8m8LUUi<RowReference>(rowChange.NgLv68MS9());
                if (mine != null && !mine.IsDeleted)
                {
                    // Only row height, column width and font properties are copied. Rows missing
                    // or deleted in the source are skipped.
                    mine.vqsLiYyP4().RowHeight = rowChange.vqsLiYyP4().RowHeight;
                    mine.vqsLiYyP4().ColumnWidth = rowChange.vqsLiYyP4().ColumnWidth;
                    mine.vqsLiYyP4().Font.Background = rowChange.vqsLiYyP4().Font.Background;
                    mine.vqsLiYyP4().Font.Bold = rowChange.vqsLiYyP4().Font.Bold;
                    mine.vqsLiYyP4().Font.Color = rowChange.vqsLiYyP4().Font.Color;
                    mine.vqsLiYyP4().Font.FontStyle = rowChange.vqsLiYyP4().Font.FontStyle;
                    mine.vqsLiYyP4().Font.Italic = rowChange.vqsLiYyP4().Font.Italic;
                    mine.vqsLiYyP4().Font.Name = rowChange.vqsLiYyP4().Font.Name;
                    mine.vqsLiYyP4().Font.OutlineFont = rowChange.vqsLiYyP4().Font.OutlineFont;
                    mine.vqsLiYyP4().Font.Shadow = rowChange.vqsLiYyP4().Font.Shadow;
                    mine.vqsLiYyP4().Font.Size = rowChange.vqsLiYyP4().Font.Size;
                    mine.vqsLiYyP4().Font.Strikethrough = rowChange.vqsLiYyP4().Font.Strikethrough;
                    mine.vqsLiYyP4().Font.Subscript = rowChange.vqsLiYyP4().Font.Subscript;
                    mine.vqsLiYyP4().Font.Underline = rowChange.vqsLiYyP4().Font.Underline;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MoveRows(JiFSkxPceZJQCFyLj2l directions)
        {
            log.DebugFormat(ResourceStrings.ucqPVPIPs(75152), directions.mh().Count);

            Dictionary<RowReference, RowReference> movedPairs = FindMovedPairs(directions);

            if (movedPairs.Count > 0)
            {
                var loopBreaker = 0;
                var movedRowsColumns = new List<RowReference>();
                RowReference toRow;

                FindLargestMove(movedPairs, movedRowsColumns, out toRow);

                // The loop is capped at twice the number of moved pairs (3 pairs allow at most 6
                // passes), so it ends even if a cut and insert never shrinks the remaining moves;
                // reaching the cap is logged at 346.
                while (movedRowsColumns.Count > 0 && loopBreaker < movedPairs.Count * 2)
                {
                    log.DebugFormat(ResourceStrings.ucqPVPIPs(75270), movedRowsColumns.Count, movedRowsColumns[0], toRow);

                    // Cuts as many rows as the block holds, starting at its first row, so the
                    // block must be contiguous, which FindLargestMove ensures.
                    movedRowsColumns[0].__n590344cc521f0806c2f8614f(movedRowsColumns.Count).Cut(Missing.Value);

                    toRow.vqsLiYyP4().Insert(Missing.Value);

                    foreach (var rowColumn in movedRowsColumns)
                    {
                        // Only rows whose sheet differs from the target's are removed at the old
                        // position and reassigned. Rows already on the target sheet are moved by
                        // the cut and insert alone.
                        if (rowColumn.ThvDHDOQG() != toRow.ThvDHDOQG())
                        {
                            ((Excel.Range)((Excel._Worksheet)rowColumn.ThvDHDOQG().mu4Xc5U3Z()).Rows[movedRowsColumns[0].LNNRVFYSx(), Missing.Value]).Delete(Missing.Value);
                            rowColumn.ld(toRow.ThvDHDOQG());
                        }
                    }

                    // Setting the correct indexes
                    FixIndexes(directions.x8ePBoJ7j());

                    FindLargestMove(movedPairs, movedRowsColumns, out toRow);
                    loopBreaker++;
                }

                if (loopBreaker >= movedPairs.Count * 2)
                {
                    log.WarnFormat(ResourceStrings.ucqPVPIPs(75398), movedPairs.Count);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<RowReference, RowReference> FindMovedPairs(JiFSkxPceZJQCFyLj2l directions)
        {
            Dictionary<RowReference, RowReference> movedPairs = new Dictionary<RowReference, RowReference>();
            foreach (var movedRowColumn in directions.mh())
            {
                var mine = Source.uTFexeKlV().oU8m8LUUi<RowReference>(movedRowColumn.NgLv68MS9());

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

            // Starting at 1 means pairs whose indexes differ by 0 or 1 never count as a move. If
            // no pair differs by more, the list stays empty and toRow stays null, which ends the
            // loop in MoveRows.
            var greatest = 1;
            foreach (var movedPair in movedPairs)
            {
                var pagesBetween = Math.Abs(movedPair.Key.LNNRVFYSx() - movedPair.Value.LNNRVFYSx());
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
                bool bFound = true;
                while (bFound)
                {
                    bFound = false;
                    // The scan restarts after any prepend. It keeps extending the block upward
                    // with the pair whose target is the current head and whose index is one less,
                    // so adjacent rows are cut in one block.
                    foreach (var movedPair in movedPairs)
                    {
                        if (movedPair.Value == myMovedRowsColumns[0] && movedPair.Key.LNNRVFYSx() == myMovedRowsColumns[0].LNNRVFYSx() - 1)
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
            // The search starts one past the given row and walks down. It returns null once the
            // lookup yields nothing at the next index. Matches that are deleted are skipped and
            // the walk continues.
            int searchIndex = movedRowColumn.LNNRVFYSx() + 1;
            while (found == null)
            {
                var destinationRowColumn = Destination.uTFexeKlV().S4hAQiG7e(movedRowColumn.FCKLnHbVE(), searchIndex, movedRowColumn.Ig5I6FPuI());
                if (destinationRowColumn == null)
                {
                    break;
                }
                found = Source.uTFexeKlV().oU8m8LUUi<RowReference>(destinationRowColumn.NgLv68MS9());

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
            foreach (var row in Source.uTFexeKlV().mv6QK0FAM(columns))
            {
                if (!row.IsDeleted)
                {
                    try
                    {
                        // The index is taken from the Excel range's Column or Row. A failure is
                        // logged and that row is skipped, so one bad range does not stop the rest.
                        row.pTrebG6ke(columns ? row.vqsLiYyP4().Column : row.vqsLiYyP4().Row);
                    }
                    catch (Exception ex)
                    {
                        log.Warn(string.Format("Error changing index to section ({0}) of row ({1})", columns ? ResourceStrings.ucqPVPIPs(75600) : ResourceStrings.ucqPVPIPs(75588), row), ex);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShiftIndexesDown(SheetRef sheet, RowReference insertedAt)
        {
            // Every reference on the same sheet at the insert index or below moves down one. For
            // example, an insert at 4 turns 4 and 7 into 5 and 8.
            int index = insertedAt.LNNRVFYSx();
            foreach (var row in Source.uTFexeKlV().mv6QK0FAM(insertedAt.Ig5I6FPuI()))
            {
                if (row.ThvDHDOQG() == sheet && row.LNNRVFYSx() >= index)
                {
                    row.pTrebG6ke(row.LNNRVFYSx() + 1);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CompactIndexes(WorkbookHandle sheetTemp, JiFSkxPceZJQCFyLj2l whatTheirInserted)
        {
            foreach (var inserted in ((SyncItemSet<RowReference, RowReference>)whatTheirInserted).x8ePBoJ7j())
            {
                if (inserted.ThvDHDOQG().vj4N41San().lo(inserted))
                {
                    foreach (var row in sheetTemp.uTFexeKlV().mv6QK0FAM(inserted.Ig5I6FPuI()))
                    {
                        // Only indexes strictly greater than the inserted one are decremented. For
                        // example, removing 4 turns 5 and 9 into 4 and 8, while 4 itself is kept.
                        if (row.ThvDHDOQG() == inserted.ThvDHDOQG() && row.LNNRVFYSx() > inserted.LNNRVFYSx())
                        {
                            row.pTrebG6ke(row.LNNRVFYSx() - 1);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateTags()
        {
            foreach (var row in Source.uTFexeKlV().RsK6CVo3A())
            {
                // Only the first tag's index is compared. If it already matches, the remaining
                // tags are left as they are.
                if (row.BsuxhsLMk().Count > 0 &&
                    row.BsuxhsLMk()[0].CeEMhg1xZ() != row.LNNRVFYSx())
                {
                    foreach (var tag in row.BsuxhsLMk())
                    {
                        tag.ygJUdrxLP(row.LNNRVFYSx());
                        tag.EteclHbwi(row.ThvDHDOQG());
                    }
                }
            }

            foreach (var column in Source.uTFexeKlV().KF3Jy0hc6())
            {
                if (column.BsuxhsLMk().Count > 0 && column.BsuxhsLMk()[0].SS4ONaXy5() != column.LNNRVFYSx())
                {
                    foreach (var tag in column.BsuxhsLMk())
                    {
                        tag.Ig5I6FPuI(column.LNNRVFYSx());
                        tag.EteclHbwi(column.ThvDHDOQG());
                    }
                }
            }

            Source.uTFexeKlV().vj4N41San();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SyncIndexes(WorkbookHandle temp)
        {
            foreach (var row in Source.uTFexeKlV().RsK6CVo3A())
            {
                var myRow = temp.uTFexeKlV().oU8m8LUUi<RowReference>(row.NgLv68MS9());
                if (myRow != null)
                {
                    var dirty = false;
                    // The source's index and sheet are authoritative. The copy's tags are
                    // rewritten only when one of them differed.
                    if (row.LNNRVFYSx() != myRow.LNNRVFYSx())
                    {
                        myRow.pTrebG6ke(row.LNNRVFYSx());
                        dirty = true;
                    }

                    if (myRow.FCKLnHbVE() != row.FCKLnHbVE())
                    {
                        myRow.EteclHbwi(temp.MckUAZaDn(row.FCKLnHbVE()));
                        dirty = true;
                    }

                    if (dirty)
                    {
                        foreach (var tag in myRow.BsuxhsLMk())
                        {
                            tag.HIgPpV5aa();
                            tag.ygJUdrxLP(row.LNNRVFYSx());
                            tag.EteclHbwi(myRow.ThvDHDOQG());
                        }
                    }
                }
            }

            foreach (var column in Source.uTFexeKlV().KF3Jy0hc6())
            {
                var myColumn = temp.uTFexeKlV().oU8m8LUUi<RowReference>(column.NgLv68MS9());
                if (myColumn != null)
                {
                    var dirty = false;
                    if (column.LNNRVFYSx() != myColumn.LNNRVFYSx())
                    {
                        myColumn.pTrebG6ke(column.LNNRVFYSx());
                        dirty = true;
                    }

                    if (myColumn.FCKLnHbVE() != column.FCKLnHbVE())
                    {
                        myColumn.EteclHbwi(temp.MckUAZaDn(column.FCKLnHbVE()));
                        dirty = true;
                    }

                    if (dirty)
                    {
                        foreach (var tag in myColumn.BsuxhsLMk())
                        {
                            tag.HIgPpV5aa();
                            tag.Ig5I6FPuI(column.LNNRVFYSx());
                            tag.EteclHbwi(myColumn.ThvDHDOQG());
                        }
                    }
                }
            }

            temp.uTFexeKlV().vj4N41San();
        }
    }
}
