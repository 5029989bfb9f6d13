/*
 * Reconciles a source workbook with a destination workbook, using the settings workbook as the
 * common baseline, and turns the differences into entries or direct edits. Execute builds one
 * change set per side by matching each side's indexed cells to the baseline by id, and records the
 * touched owners and sheets in VisitedNodes. It then runs the handlers in a fixed order: remote
 * moves, local moves, remote additions, remote modifications, remote deletions, local deletions.
 * The handlers read the moved and modified flags that BuildChangeSet set on the cells, so the
 * change sets must be built before any handler runs. Each handler finds counterparts by id or
 * position in Source and Destination, then either adds an option to Entries or changes cells
 * directly by reverting, cutting ranges, re-indexing or clearing history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Logging;
using Synchronization;
using CellOptions;
using RangeOptions;
using MoveOptions;
using Reflection;
using Excel = Microsoft.Office.Interop.Excel;
namespace SheetSync.Reconciliation
{
    /// <summary>
    /// Source, Destination, Settings, VisitedNodes and Entries are inherited from SyncTaskBase;
    /// this class only fills VisitedNodes and Entries and edits cells.
    /// </summary>
    internal sealed class SheetSyncJob : SyncTaskBase
    {
        /// <summary>
        /// Assigned once in the static constructor at the end of the class.
        /// </summary>
        private static readonly ILog Log;
        
        public SheetSyncJob(WorkbookSessions.WorkbookHandle source, WorkbookSessions.WorkbookHandle destination, WorkbookSessions.WorkbookHandle settings) : 
                base(source, destination, settings)
        {
        }
        
        /// <summary>
        /// Each handler runs only when its list is non-empty, and in this order, so moved cells get
        /// their new positions before the position-based lookups in the later handlers.
        /// </summary>
        public override void Execute()
        {
            // The pushed context is popped when the using block ends, including on exceptions.
            using (NDC.Push("SolvaTra AddIn"))
            {
                // Successful is set only as the last step, so an exception in any handler leaves
                // the operation unmarked.
                using (ODC operation = new ODC("Document merge"))
                {
                    Log.Debug("Generating Local change Set");
                    // Both sides are compared to the same baseline, so a cell changed on both
                    // sides shows up in both change sets with its own flags.
                    var localChanges = BuildChangeSet(Source, Settings);
                    Log.Debug("Generation Remote change Set");
                    var remoteChanges = BuildChangeSet(Destination, Settings);
                    Log.InfoFormat("Local Changeset: {0}, Remote Changeset: {1}", localChanges, remoteChanges);
                    // Runs after both sets exist and before any handler, so visited marks reflect
                    // the state as detected, not after edits.
                    MarkVisited(localChanges, remoteChanges);
                    if (remoteChanges.GetMoved().Count > 0)
                    {
                        Log.InfoFormat("Handling {0} Moved Local Deleted Remote Sheets", remoteChanges.GetMoved().Count);
                        HandleRemoteMoves(remoteChanges);
                    }
                    if (localChanges.GetMoved().Count > 0)
                    {
                        Log.InfoFormat("Handling {0} Moved Local New Remote Deleted Sheets", localChanges.GetMoved().Count);
                        HandleLocalMoves(localChanges);
                    }
                    if (remoteChanges.GetAdded().Count > 0)
                    {
                        Log.InfoFormat("handling {0} added sheets", remoteChanges.GetAdded().Count);
                        HandleAdditions(remoteChanges);
                    }
                    if (remoteChanges.GetModified().Count > 0)
                    {
                        Log.InfoFormat("handling {0} modifications", remoteChanges.GetModified().Count);
                        HandleModifications(remoteChanges);
                    }
                    if (remoteChanges.GetDeleted().Count > 0)
                    {
                        Log.InfoFormat("handling {0} deletions", remoteChanges.GetDeleted().Count);
                        HandleRemoteDeletions(remoteChanges);
                    }
                    if (localChanges.GetDeleted().Count > 0)
                    {
                        Log.InfoFormat("handling {0} new sheets", localChanges.GetDeleted().Count);
                        HandleLocalDeletions(localChanges);
                    }
                    operation.Successful = true;
                }
            }
        }
        
        /// <summary>
        /// Only cells with an owner that is neither ignored nor read-only are classified; all
        /// others are skipped silently.
        /// </summary>
        private static ChangeSet BuildChangeSet(WorkbookSessions.WorkbookHandle workbook, WorkbookSessions.WorkbookHandle baseline)
        {
            ChangeSet changes = new ChangeSet();
            foreach (CellAddress cell in workbook.GetIndex().GetItems())
            {
                if(cell.GetOwner() != null && !cell.GetOwner().IsIgnored()
                            && !cell.GetOwner().IsReadOnly()){
                    CellAddress original = baseline.GetIndex().FindById<CellAddress>(cell.GetId());
                    // No baseline counterpart means the cell is new; it goes into both added and
                    // modified, with flags from its own content: a new cell holding a value in
                    // default format is value-modified but not format-modified.
                    if (original == null){
                        changes.GetAdded().Add(cell);
                        changes.GetModified().Add(cell);
                        cell.SetValueModified(!cell.IsValueEmpty());
                        cell.SetFormatModified(!cell.IsFormatDefault());
                    }
                    else if (cell.IsDeleted){
                        changes.GetDeleted().Add(cell);
                        cell.SetValueModified(true);
                        cell.SetFormatModified(true);
                    }
                    else{
                        // Position, value and format are checked independently, so one cell can be
                        // both moved and modified; flags are only ever set to true here, never
                        // cleared.
                        if (!cell.PositionEquals(original)){
                            changes.GetMoved().Add(cell);
                            cell.SetMoved(true);
                        }
                        if (!cell.ValueEquals(original)){
                            changes.GetModified().Add(cell);
                            cell.SetValueModified(true);
                        }
                        if (!cell.FormatEquals(original)){
                            changes.GetModified().Add(cell);
                            cell.SetFormatModified(true);
                        }
                    }
                }
            }
            return changes;
        }
        
        /// <summary>
        /// Local changes mark the cell owners themselves, while remote changes mark the owner's
        /// sheet and skip it when the sheet is null; remote deletions are not marked at all.
        /// </summary>
        private void MarkVisited(ChangeSet localChanges, ChangeSet remoteChanges)
        {
            foreach (CellAddress added in localChanges.GetAdded())
            {
                VisitedNodes.Add(added.GetOwner());
            }
            foreach (CellAddress modified in localChanges.GetModified())
            {
                VisitedNodes.Add(modified.GetOwner());
            }
            foreach (CellAddress moved in localChanges.GetMoved())
            {
                VisitedNodes.Add(moved.GetOwner());
            }
            foreach (CellAddress deleted in localChanges.GetDeleted())
            {
                VisitedNodes.Add(deleted.GetOwner());
            }
            foreach (CellAddress added in remoteChanges.GetAdded())
            {
                if (added.GetOwner().GetSheet() != null)
                {
                    VisitedNodes.Add(added.GetOwner().GetSheet());
                }
            }
            foreach (CellAddress modified in remoteChanges.GetModified())
            {
                if (modified.GetOwner().GetSheet() != null)
                {
                    VisitedNodes.Add(modified.GetOwner().GetSheet());
                }
            }
            foreach (CellAddress moved in remoteChanges.GetMoved())
            {
                if (moved.GetOwner().GetSheet() != null)
                {
                    VisitedNodes.Add(moved.GetOwner().GetSheet());
                }
            }
        }
        
        /// <summary>
        /// Returns null both when nothing is indexed at the position and when the cell there is not
        /// movable, so callers treat an immovable occupant as no occupant.
        /// </summary>
        private static CellAddress FindMovableCell(WorkbookSessions.WorkbookHandle workbook, string sheetName, int row, 
                int column)
        {
            CellAddress cell = workbook.GetIndex().FindAt(sheetName, row, column);
            if (cell == null || !cell.IsMovable())
            {
                return null;
            }
            return cell;
        }

        /// <summary>
        /// For each non-empty remote modification with a live local counterpart, a conflict needs
        /// both sides to have changed the same aspect to different results; &amp;&amp; binds
        /// tighter than ||, so value and format are tested as two separate pairs.
        /// </summary>
        private void HandleModifications(ChangeSet changes)
        {
            RangeGrouping.RangeGrouper grouper = new RangeGrouping.RangeGrouper();
            foreach (CellAddress remote in changes.GetModified())
            {
                    if (!remote.IsEmpty())
                    {
                        CellAddress local = Source.GetIndex().FindById<CellAddress>(remote.GetId());
                        if (local != null)
                        {
                            if(!local.IsDeleted){
                                // Example: local is value-modified, remote only format-modified;
                                // neither pair holds, so there is no conflict and the remote cell
                                // is reverted to the local one.
                                if (local.IsValueModified() && remote.IsValueModified() && !local.ValueEquals(remote) || local.IsFormatModified() && remote.IsFormatModified() && !local.FormatEquals(remote))
                                {
                                    grouper.Add2(new CellChange(local, remote));
                                }
                                else
                                {
                                    Log.DebugFormat("Remote sheet needs rename but moved by the local user. Changing local name back" + "to name it had when the record was collected."+" {0}", remote);
                                    remote.RevertTo(local);
                                }
                            }
                        }
                        else
                        {
                            Log.DebugFormat("Could not locate modification target for {0} in local document, trying " + "to get a new.", remote);
                            // Without a local counterpart by id, the remote cell is bound to
                            // whatever Source range sits at its sheet, row and column.
                            Excel.Range range = Source.GetRange(remote.GetSheetName(), remote.GetRow(), remote.GetColumn());
                            remote.SetRange(range);
                        }
                    }
                }
            
            // Each group becomes one MultiCellOption; group[0] assumes the grouper never returns
            // an empty group.
            foreach (List<CellChange> group in grouper.GetGroups())
            {
                Log.DebugFormat("Got resolution for remote sheet {0} with count {1}", group[0].GetCell(), group.Count);
                Entries.Add(new MultiCellOption(Source, group));
            }
        }
        
        /// <summary>
        /// Considers remote moves whose local counterpart exists, is not deleted and still sits at
        /// a different position.
        /// </summary>
        private void HandleRemoteMoves(ChangeSet changes)
        {
            Log.DebugFormat("Handling {0} movable sheets", changes.GetMoved().Count);
            CellRangeGrouping.CellGroupCollector collector = new CellRangeGrouping.CellGroupCollector();
            foreach (CellAddress remote in changes.GetMoved())
            {
                    CellAddress local = Source.GetIndex().FindById<CellAddress>(remote.GetId());
                    if (local != null && !local.PositionEquals(remote) && !local.IsDeleted)
                    {
                        // The local occupant is the movable Source cell at the remote's new
                        // position; it is dropped when its Destination counterpart is blank, and
                        // only otherwise is the Destination cell at the local position looked up.
                        CellAddress localOccupant = FindMovableCell(Source, remote.GetSheetName(), remote.GetRow(), remote.GetColumn());
                        CellAddress remoteOccupant = null;
                        if (localOccupant != null)
                        {
                            CellAddress counterpart = Destination.GetIndex().FindById<CellAddress>(localOccupant.GetId());
                            if(counterpart != null && counterpart.IsBlank()){
                                localOccupant = null;
                            }else{
                                remoteOccupant = FindMovableCell(Destination, local.GetSheetName(), local.GetRow(), local.GetColumn());
                            }
                        }
                        CellMapping mapping = new CellMapping(local, localOccupant, remote, remoteOccupant);
                        collector.AddCell(mapping);
                }
            }
            List<List<CellMapping>> groups = collector.GroupCells();
            Log.DebugFormat("Moved sheet has neighbour to move {0}", groups.Count);
            Dictionary<CellSpan, List<CellMapping>> batched = new Dictionary<CellSpan, List<CellMapping>>();
            foreach (List<CellMapping> group in groups)
            {
                // A group becomes a MoveCellsOption entry when any mapping has a non-blank local
                // occupant or a blank local cell; only groups with free targets and non-blank
                // cells are cut in place.
                if (group.Any(c => c.GetLocalOccupant() != null && !c.GetLocalOccupant().IsBlank() || c.GetLocal().IsBlank()))
                {
                    Log.DebugFormat("Group {1} has non-empty sheets / neighbours ({0}), moving individually",
                                         group.Count, group[0].GetLocal());
                    Entries.Add(new MoveCellsOption(Source, group));
                    continue;
                }
                Log.DebugFormat("Group {1} has empty neighbours ({0}), moving batched", group.Count,
                                     group[0].GetLocal());
                // The span runs from the first to the last local cell, so it depends on the
                // collector returning each group in positional order.
                CellSpan span = Source.GetSpan(group[0].GetLocal(), group[group.Count - 1].GetLocal());
                // Dictionary.Add throws on a repeated key, so every batched group must produce a
                // distinct span.
                batched.Add(span, group);
            }
            foreach (KeyValuePair<CellSpan, List<CellMapping>> entry in batched)
            {
                Log.DebugFormat("Group {1} has empty neighbours ({0}), moving batched", entry.Value.Count, 
                                     entry.Value[0].GetLocal());
                // Passing the span's range lets MoveGroup use it as the cut source instead of
                // rebuilding it from the mappings.
                MoveGroup(entry.Value, entry.Key.GetRange());
            }
        }
        
        /// <summary>
        /// Mirrors HandleRemoteMoves with the sides swapped, but without the check that positions
        /// differ and without a batched path.
        /// </summary>
        private void HandleLocalMoves(ChangeSet changes)
        {
            CellRangeGrouping.CellGroupCollector collector = new CellRangeGrouping.CellGroupCollector();
            foreach (CellAddress local in changes.GetMoved())
            {
                    CellAddress remote = Destination.GetIndex().FindById<CellAddress>(local.GetId());
                    if (remote != null && !remote.IsDeleted)
                    {
                        // The remote occupant is the movable Destination cell at the local's new
                        // position; it is dropped when its Source counterpart is blank.
                        CellAddress remoteOccupant = FindMovableCell(Destination, local.GetSheetName(), local.GetRow(), local.GetColumn());
                        CellAddress localOccupant = null;
                        if (remoteOccupant != null)
                        {
                            CellAddress counterpart = Source.GetIndex().FindById<CellAddress>(remoteOccupant.GetId());
                            if(counterpart != null && counterpart.IsBlank()){
                                remoteOccupant = null;
                            }
                            else{
                                localOccupant = FindMovableCell(Source, remote.GetSheetName(), remote.GetRow(), remote.GetColumn());
                            }
                        }

                        CellMapping mapping = new CellMapping(local, localOccupant, remote, remoteOccupant);
                        collector.AddCell(mapping);
                }
            }
            foreach (List<CellMapping> candidate in collector.GroupCells())
            {
                List<CellMapping> group = candidate;
                // Only groups with some mapping whose remote cell and remote occupant are both
                // non-empty produce an entry; other groups are left untouched by this method.
                if (group.Any(c => c.GetRemoteOccupant() != null && !c.GetRemote().IsEmpty()
                                     && !c.GetRemoteOccupant().IsEmpty()))
                {
                    Log.DebugFormat("Group {1} has non-empty local neighbour ({0})", group.Count,
                                         group[0].GetLocal());
                    Entries.Add(new MoveCellsOption(Source, group));
                }
            }
        }
        
        /// <summary>
        /// Requires a non-empty list; the cut source defaults to the Source range between the first
        /// and last local cells.
        /// </summary>
        private void MoveGroup(IList<CellMapping> movedGroup, Excel.Range sourceRange = null)
        {
            CellMapping first = movedGroup[0];
            CellMapping last = movedGroup[movedGroup.Count - 1];
            Excel.Range from = sourceRange ?? FormulaRepairer.GetRangeBetween(Source, first.GetLocal(), last.GetLocal());
            Excel.Range to = FormulaRepairer.GetRangeBetween(Source, first.GetRemote(), 
                                   last.GetRemote());
            // Range.Cut with a destination moves contents and formats in the workbook; the model
            // is brought in line right after.
            from.Cut(to);
            // Every local cell is assigned the first remote's sheet, so the group is expected to
            // lie on a single sheet.
            WorksheetModel.SheetRef sheet = first.GetRemote().GetOwner().GetSheet();
            foreach (CellMapping mapping in movedGroup)
            {
                mapping.GetLocal().SetRow(mapping.GetRemote().GetRow());
                mapping.GetLocal().SetColumn(mapping.GetRemote().GetColumn());
                mapping.GetLocal().SetSheet(sheet);
            }
        }
        
        /// <summary>
        /// When Source already holds a non-empty cell with a different id at an added cell's
        /// position, the added cell is registered in its own workbook's index under that local id,
        /// linking the two cells by id.
        /// </summary>
        private void HandleAdditions(ChangeSet changes)
        {
            foreach (CellAddress added in changes.GetAdded())
            {
                    CellAddress existing = Source.GetIndex().FindAt(added.GetSheetName(), added.GetRow(), added.GetColumn());
                    if (existing != null && !existing.IsEmpty() && added.GetId() != existing.GetId())
                    {
                        // Each failure is logged and skipped, so one failed registration does not
                        // stop the remaining additions.
                        try
                        {
                            Log.DebugFormat("Creating sheet {0} with id {1}", added, existing.GetId());
                            added.GetOwner().GetWorkbook().GetIndex().AddWithId(added, existing.GetId());
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorFormat("Could not add sheet {0}, the local sheet at that position is {1}", ex, 
                                                 added, existing);
                        }
                    }
                }
        }
        
        /// <summary>
        /// Acts only when a non-deleted local counterpart exists and Destination has nothing
        /// indexed at the local cell's position.
        /// </summary>
        private void HandleRemoteDeletions(ChangeSet changes)
        {
            foreach (CellAddress remote in changes.GetDeleted())
            {
                    if (!remote.IsEmpty())
                    {
                        CellAddress local = Source.GetIndex().FindById<CellAddress>(remote.GetId());
                        if (local != null && !local.IsDeleted)
                        {
                            if(Destination.GetIndex().FindAt(local.GetSheetName(), local.GetRow(), local.GetColumn()) == null)
                            {
                                // BuildChangeSet set both flags on every deleted cell, so in
                                // practice this reduces to a local change that differs from the
                                // remote's value or format.
                                if (local.IsValueModified() && remote.IsValueModified() && !local.ValueEquals(remote) || local.IsFormatModified() && remote.IsFormatModified() && !local.FormatEquals(remote))
                                {
                                    Entries.Add(new SingleRangeOption(Source, local, remote));
                                }
                                else
                                {
                                    Log.DebugFormat("Sheet to be deleted was moved in the remote and locally does not exist " +
                                                                "anymore, clearing the history! {0}", remote);
                                    // Without a conflict the deletion is not applied here; only
                                    // the local cell's history is emptied.
                                    local.GetHistory().Clear();
                                }
                            }
                        }
                    }
                }
        }
        
        /// <summary>
        /// Mirror of HandleRemoteDeletions for locally deleted cells, checking that Source has
        /// nothing at the remote cell's position.
        /// </summary>
        private void HandleLocalDeletions(ChangeSet changes)
        {
            foreach (CellAddress local in changes.GetDeleted())
            {
                    if (!local.IsEmpty())
                    {
                        CellAddress remote = Destination.GetIndex().FindById<CellAddress>(local.GetId());
                        if (remote != null && !remote.IsDeleted)
                        {
                            if(Source.GetIndex().FindAt(remote.GetSheetName(), remote.GetRow(), remote.GetColumn()) == null)
                            {
                                // The local flags are both true from BuildChangeSet, so a conflict
                                // needs a remote change that differs; otherwise nothing happens.
                                if (remote.IsValueModified() && local.IsValueModified() && !remote.ValueEquals(local) || remote.IsFormatModified() && local.IsFormatModified() && !remote.FormatEquals(local))
                                {
                                    Entries.Add(new SingleRangeOption(Source, local, remote));
                                }
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Names the logger after the declaring type, SheetSyncJob, by reflection.
        /// </summary>
        static SheetSyncJob()
        {
            Log = SolvaTra.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
