/*
 * Offers two ways to settle a rectangular block of changed cells, where each cell is paired with a
 * synced counterpart. The constructor fills gaps in each new cell from its synced cell, then
 * snapshots the block from the first new cell to the last. The first option pastes that snapshot
 * back over the block, and the other copies every synced cell onto its new cell. OptionBase
 * decides when ApplyOption and SelectTarget run.
 */
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using SolvaTra.Common.Utilities;
using System;
using SelectionOptions;

namespace CellOptions
{
    sealed class MultiCellOption : OptionBase
    {
        private readonly IList<CellChange> cellChanges;
        private readonly CellSpan savedSpan;

        public MultiCellOption(WorkbookSessions.WorkbookHandle session, IList<CellChange> cellsData)
            : base(session)
        {
            cellChanges = cellsData;

            // This check must come before the [0] and Count - 1 indexing below, which cannot work
            // on an empty list.
            ArgChecker.AssertArgNotNullOrEmpty(cellsData, StringResources.ResourceStrings.Get(58746));

            foreach (var i in cellsData)
            {
                i.GetNewCell().Refresh(true);
                i.GetSyncedCell().Refresh(true);
                // This only fills gaps: a formula or format already in the new cell is not
                // overwritten here, so the snapshot taken afterwards keeps it along with anything
                // carried over.
                if (!i.GetNewCell().HasFormula() && i.GetSyncedCell().HasFormula())
                {
                    RangeCopying.RangeCopyExtensions.CopyFormulaAndComment(i.GetSyncedCell().GetRange(), i.GetNewCell().GetRange());
                }
                if (!i.GetNewCell().HasFormat() && i.GetSyncedCell().HasFormat())
                {
                    RangeCopying.RangeCopyExtensions.PasteFormats(i.GetSyncedCell().GetRange(), i.GetNewCell().GetRange());
                }
            }
            // The first and last entries are used as opposite corners, so the list is read in
            // top-left to bottom-right order. The span is captured after the gap-filling loop, so
            // it includes the copied content.
            savedSpan = cellChanges[0].GetNewCell().GetSheet().GetSession().CaptureSpan(cellChanges[0].GetNewCell(), cellChanges[cellChanges.Count - 1].GetNewCell());
        }

        public override string Name
        {
            get
            {
                return string.Format(StringResources.ResourceStrings.Get(58768), cellChanges[0].GetNewCell().GetSheetName(), Reflection.FormulaRepairer.FormatRangeAddress(cellChanges[0].GetNewCell(), cellChanges[cellChanges.Count - 1].GetNewCell()));
            }
        }

        public override int DefaultSelectedOption
        {
            get
            {
                return FirstOptionValue;
            }
        }

        public override KeyValuePair<int, string>[] Options
        {
            get
            {
                return new KeyValuePair<int, string>[] 
                {
                    new KeyValuePair<int, string>(FirstOptionValue, StringResources.ResourceStrings.Get(58836)),
                    new KeyValuePair<int, string>(SecondOptionValue, StringResources.ResourceStrings.Get(58864))
                };
            }
        }

        protected override void SelectTarget()
        {
            ((Excel._Worksheet)cellChanges[0].GetNewCell().GetSheet().GetWorksheet()).Select(System.Reflection.Missing.Value);
            var first = cellChanges[0].GetNewCell();
            var last = cellChanges[cellChanges.Count - 1].GetNewCell();
            // The block size comes from the corner coordinates: first at row 3, column 2 and last
            // at row 5, column 4 gives Resize[3, 3].
            first.GetRange().Resize[last.GetRow() - first.GetRow() + 1, last.GetColumn() - first.GetColumn() + 1].Select();
        }

        protected override void ApplyOption(int option)
        {
            if (option == FirstOptionValue)
            {
                // Pasting the whole snapshot at the first new cell restores the block in one call,
                // because that cell is the snapshot's top-left corner.
                RangeCopying.RangeCopyExtensions.CopyFormulasAndFormats(savedSpan.GetRange(), cellChanges[0].GetNewCell().GetRange());
            }
            else
            {
                for (int i = 0; i < cellChanges.Count; i++)
                {
                    cellChanges[i].GetSyncedCell().CopyTo(cellChanges[i].GetNewCell());
                }
            }
        }
    }
}
