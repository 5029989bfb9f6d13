/*
 * Offers two outcomes for one cell whose current state may differ from an earlier one, including
 * the case where the current cell was deleted. The constructor refreshes both addresses and
 * snapshots the current cell only while it exists. GetTargetRange picks the cell to act on. The
 * first option keeps the current state, either the snapshot or an empty cell if it was deleted.
 * The second pastes the previous content when the cell was deleted and clears it otherwise.
 */
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using SolvaTra.Common.Utilities;
using System;
using SelectionOptions;
namespace RangeOptions
{
    sealed class SingleRangeOption : OptionBase
    {
        private readonly CellAddress currentCell;
        private readonly CellAddress previousCell;
        private readonly CellSpan savedSpan;

        public SingleRangeOption(WorkbookSessions.WorkbookHandle session, CellAddress cell, CellAddress oldCell)
            : base(session)
        {
            ArgChecker.AssertArgNotNull(cell, StringResources.ResourceStrings.Get(58560));
            ArgChecker.AssertArgNotNull(oldCell, StringResources.ResourceStrings.Get(58590));

            currentCell = cell;
            previousCell = oldCell;
            currentCell.Refresh(true);
            previousCell.Refresh(true);
            // savedSpan stays null for a deleted cell; ApplyOption reads it only on the
            // non-deleted path.
            if (!currentCell.IsDeleted)
                savedSpan = currentCell.GetSheet().GetSession().CaptureSpan(currentCell, currentCell);
        }

        public override string Name
        {
            get
            {
                // When the current cell is deleted, the label names the previous cell instead.
                var cell = currentCell.IsDeleted ? previousCell : currentCell;
                return string.Format(StringResources.ResourceStrings.Get(58626), cell.GetSheetName(), Reflection.FormulaRepairer.FormatRangeAddress(cell, null));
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
                    new KeyValuePair<int, string>(FirstOptionValue, StringResources.ResourceStrings.Get(58696)),
                    new KeyValuePair<int, string>(SecondOptionValue, StringResources.ResourceStrings.Get(58724))
                };
            }
        }

        protected override void SelectTarget()
        {
            GetTargetRange().Select();
        }

        protected override void ApplyOption(int option)
        {
            if (option == FirstOptionValue)
            {
                if (currentCell.IsDeleted)
                    GetTargetRange().Clear();
                else
                    RangeCopying.RangeCopyExtensions.CopyFormulasAndFormats(savedSpan.GetRange(), GetTargetRange());
            }
            else
            {
                if (currentCell.IsDeleted)
                {
                    // The previous cell's formulas and formats are copied to the same row and
                    // column on the current cell's sheet.
                    RangeCopying.RangeCopyExtensions.CopyFormulasAndFormats(previousCell.GetRange(), GetTargetRange());
                }
                else
                {
                    GetTargetRange().Clear();
                }
            }
        }

        private Excel.Range GetTargetRange()
        {
            if (!currentCell.IsDeleted)
                return currentCell.GetRange();
            // A deleted current cell is replaced by the previous cell's row and column on the
            // current cell's sheet. For example, a previous cell at row 4, column 2 yields row 4,
            // column 2 there.
            return currentCell.GetSheet().GetCell(previousCell.GetRow(), previousCell.GetColumn());
        }
    }
}
