/*
 * Keeps a block of cells at its source position or moves it to its target position, and remembers
 * which way was last applied so that switching can move the cells back. The constructor resolves
 * each mapping and copies formulas and formats to whichever side lacks them. It also supplies a
 * missing synced cell on the target's linked sheet and snapshots the source and synced blocks.
 * ApplyOption compares the requested option with SelectedOption, which still holds the previously
 * applied value: values below SecondOptionValue mean the cells sit at the source, and higher
 * values mean they sit at the target. Options adds a variant of each choice when some mapping has
 * formulas on both sides.
 */
using Excel = Microsoft.Office.Interop.Excel;
using SolvaTra.Common.Utilities;
using System;
using System.Collections.Generic;
using SelectionOptions;

namespace MoveOptions
{
    sealed class MoveCellsOption : OptionBase
    {
        /// <summary>
        /// The list is read in order, and the first and last entries act as opposite corners of the
        /// source, target and synced blocks.
        /// </summary>
        private readonly IList<CellMapping> mappings;
        private readonly CellSpan sourceSpan;
        private readonly CellSpan syncedSpan;
        private static readonly SolvaTra.Common.Logging.ILog Log = SolvaTra.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public MoveCellsOption(WorkbookSessions.WorkbookHandle session, IList<CellMapping> moveCells)
            : base(session)
        {
            ArgChecker.AssertArgNotNullOrEmpty(moveCells, StringResources.ResourceStrings.Get(58886));

            mappings = moveCells;

            foreach (var i in moveCells)
            {
                Log.DebugFormat(StringResources.ResourceStrings.Get(58908), i.GetSource());
                i.Resolve();
                // The four checks run in this order so that gaps are filled both ways,
                // target-to-source first and then source-to-target. Once one side has been filled,
                // the later check for the opposite direction no longer matches.
                if (i.GetTarget().HasFormula() && !i.GetSource().HasFormula())
                {
                    RangeCopying.RangeCopyExtensions.CopyFormulaAndComment(i.GetTarget().GetRange(), i.GetSource().GetRange());
                }
                if (i.GetTarget().HasFormat() && !i.GetSource().HasFormat())
                {
                    RangeCopying.RangeCopyExtensions.PasteFormats(i.GetTarget().GetRange(), i.GetSource().GetRange());
                }
                if (!i.GetTarget().HasFormula() && i.GetSource().HasFormula())
                {
                    RangeCopying.RangeCopyExtensions.CopyFormulaAndComment(i.GetSource().GetRange(), i.GetTarget().GetRange());
                }
                if (!i.GetTarget().HasFormat() && i.GetSource().HasFormat())
                {
                    RangeCopying.RangeCopyExtensions.PasteFormats(i.GetSource().GetRange(), i.GetTarget().GetRange());
                }

                // A mapping without a synced cell gets one at the target's row and column on the
                // target sheet's linked sheet. This gives syncedSpan and the SecondOptionValue
                // branches a cell for every mapping.
                if (i.GetSyncedCell() == null)
                {
                    i.SetSyncedCell(new CellAddress(StringResources.ResourceStrings.Get(59000), i.GetTarget().GetSheet().GetLinkedSheet(), i.GetTarget().GetRow(), i.GetTarget().GetColumn()));
                }
            }

            // Both snapshots are taken after the reconciling loop, so they hold the filled-in
            // content that ApplyOption pastes back when switching options.
            sourceSpan = Context.CaptureSpan(mappings[0].GetSource(), mappings[mappings.Count - 1].GetSource());
            syncedSpan = Context.CaptureSpan(mappings[0].GetSyncedCell(), mappings[mappings.Count - 1].GetSyncedCell());
        }

        public override string Name
        {
            get
            {
                CellAddress firstSource = mappings[0].GetSource();
                CellAddress lastSource = mappings[mappings.Count - 1].GetSource();
                CellAddress firstTarget = mappings[0].GetTarget();
                CellAddress lastTarget = mappings[mappings.Count - 1].GetTarget();

                var src = Reflection.FormulaRepairer.FormatRangeAddress(firstSource, lastSource);
                var dst = Reflection.FormulaRepairer.FormatRangeAddress(firstTarget, lastTarget);

                // Sheets are compared by name. A same-sheet move uses the three-argument text, and
                // a cross-sheet move also names the target sheet.
                if (firstSource.GetSheetName() == firstTarget.GetSheetName())
                {
                    return string.Format(StringResources.ResourceStrings.Get(59012), firstSource.GetSheetName(), src, dst);
                }
                else
                {
                    return string.Format(StringResources.ResourceStrings.Get(59092), firstSource.GetSheetName(), src, firstTarget.GetSheetName(), dst);
                }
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
                var firstOption = new KeyValuePair<int, string>(FirstOptionValue, StringResources.ResourceStrings.Get(59180));
                var secondOption = new KeyValuePair<int, string>(SecondOptionValue, StringResources.ResourceStrings.Get(59208));

                bool hasContent = false;
                foreach (var i in mappings)
                {
                    // Extra variants are offered only when some mapping has a formula at both
                    // source and target; the loop stops at the first such mapping.
                    if (i.GetSource().HasFormula() && i.GetTarget().HasFormula() || i.GetSource().HasFormula() && i.GetTarget().HasFormula())
                    {
                        hasContent = true;
                        break;
                    }
                }

                if (hasContent)
                {
                    // The entries are ordered 100, 101, 200, 201, so each variant follows the
                    // choice it extends, and ApplyOption handles the +1 values as separate cases.
                    return new KeyValuePair<int, string>[] 
                    {
                        firstOption,
                        new KeyValuePair<int, string>(FirstOptionValue + 1, StringResources.ResourceStrings.Get(59230)),
                        secondOption,
                        new KeyValuePair<int, string>(SecondOptionValue + 1, StringResources.ResourceStrings.Get(59284))
                    };
                }
                else
                {
                    return new KeyValuePair<int, string>[] { firstOption, secondOption };
                }
            }
        }

        protected override void SelectTarget()
        {
            // SelectedOption is -1 before anything is applied, so the source block is selected
            // then and for 100 or 101. For 200 and 201 the cells were moved, so the block at the
            // target coordinates on the linked sheet is selected.
            if (SelectedOption < SecondOptionValue)
            {
                ((Excel._Worksheet)mappings[0].GetSource().GetSheet().GetWorksheet()).Select(System.Reflection.Missing.Value);
                var first = mappings[0].GetSource();
                var last = mappings[mappings.Count - 1].GetSource();
                first.GetRange().Resize[last.GetRow() - first.GetRow() + 1, last.GetColumn() - first.GetColumn() + 1].Select();
            }
            else
            {
                var sheet = mappings[0].GetTarget().GetSheet().GetLinkedSheet();
                ((Excel._Worksheet)sheet.GetWorksheet()).Select(System.Reflection.Missing.Value);
                var first = mappings[0].GetTarget();
                var last = mappings[mappings.Count - 1].GetTarget();
                // The block is looked up by row and column on a different sheet, so GetCell on
                // that sheet supplies the anchor instead of the target's own range.
                sheet.GetCell(first.GetRow(), first.GetColumn()).Resize[last.GetRow() - first.GetRow() + 1, last.GetColumn() - first.GetColumn() + 1].Select();
            }
        }

        protected override void ApplyOption(int option)
        {
            // Each case first undoes a move if the cells are on the other side. SelectedOption
            // still holds the previous choice here, because both this method and OptionBase assign
            // it only afterwards. For example, going from 200 to 100 cuts the target block back to
            // the source and then repastes both snapshots.
            switch (option)
            {
                case FirstOptionValue:
                    if (SelectedOption >= SecondOptionValue)
                    {
                        MoveTargetToSource();
                        RangeCopying.RangeCopyExtensions.CopyFormulasAndFormats(sourceSpan.GetRange(), mappings[0].GetSource().GetRange());
                        RangeCopying.RangeCopyExtensions.CopyFormulasAndFormats(syncedSpan.GetRange(), mappings[0].GetSyncedCell().GetRange());
                    }
                    else
                    {
                        // No move was made, so only the source snapshot needs repasting.
                        RangeCopying.RangeCopyExtensions.CopyFormulasAndFormats(sourceSpan.GetRange(), mappings[0].GetSource().GetRange());
                    }
                    break;
                case FirstOptionValue + 1:
                    if (SelectedOption >= SecondOptionValue)
                    {
                        MoveTargetToSource();
                        RangeCopying.RangeCopyExtensions.CopyFormulasAndFormats(syncedSpan.GetRange(), mappings[0].GetSyncedCell().GetRange());
                    }
                    // This runs in both branches: after any move back, each target receives a copy
                    // of its source, so the content exists at both positions.
                    foreach (var i in mappings)
                    {
                        i.GetTarget().CopyFrom(i.GetSource().GetRange());
                    }
                    break;
                case SecondOptionValue:
                    // From -1, 100 or 101, the cells are first cut to the target. Each target is
                    // then overwritten from its synced cell, and linked cells are refilled from
                    // the sources.
                    if (SelectedOption < SecondOptionValue)
                    {
                        MoveSourceToTarget();
                        foreach (var i in mappings)
                        {
                            i.GetTarget().CopyFrom(i.GetSyncedCell().GetRange());
                        }
                        RestoreLinkedCells();
                    }
                    else
                    {
                        // The cells already sit at the target, so only the synced content is
                        // copied in.
                        foreach (var i in mappings)
                        {
                            i.GetTarget().CopyFrom(i.GetSyncedCell().GetRange());
                        }
                    }
                    break;
                case SecondOptionValue + 1:
                    if (SelectedOption < SecondOptionValue)
                    {
                        MoveSourceToTarget();
                        // The source snapshot is pasted with its top-left corner at the first
                        // synced cell.
                        RangeCopying.RangeCopyExtensions.CopyFormulasAndFormats(sourceSpan.GetRange(), mappings[0].GetSyncedCell().GetRange());
                        RestoreLinkedCells();
                    }
                    else
                    {
                        // Without a move, the source snapshot is pasted on the synced cell's sheet
                        // at the first target's row and column.
                        RangeCopying.RangeCopyExtensions.CopyFormulasAndFormats(sourceSpan.GetRange(), mappings[0].GetSyncedCell().GetSheet().GetCell(mappings[0].GetTarget().GetRow(), mappings[0].GetTarget().GetColumn()));
                    }
                    break;
                default:
                    break;
            }

            // Recording the option here lets the next call know where the cells are; OptionBase
            // then stores the same value again.
            SelectedOption = option;
        }

        private void MoveSourceToTarget()
        {
            // Both blocks span the first to the last mapping. Range.Cut with a destination moves
            // the source rectangle there, and Excel updates formulas that refer to the moved
            // cells.
            Excel.Range source = Reflection.FormulaRepairer.GetRangeBetween(Context, mappings[0].GetSource(), mappings[mappings.Count - 1].GetSource());
            Excel.Range target = Reflection.FormulaRepairer.GetRangeBetween(Context, mappings[0].GetTarget(), mappings[mappings.Count - 1].GetTarget());
            source.Cut(target);//Move Cells, not Move Ranges
        }

        private void MoveTargetToSource()
        {
            Excel.Range target = Reflection.FormulaRepairer.GetRangeBetween(Context, mappings[0].GetTarget(), mappings[mappings.Count - 1].GetTarget());
            Excel.Range source = Reflection.FormulaRepairer.GetRangeBetween(Context, mappings[0].GetSource(), mappings[mappings.Count - 1].GetSource());
            target.Cut(source);//Move Cells, not Move Ranges

        }

        /// <summary>
        /// Linked cells are optional per mapping; those present are refilled from their source
        /// cells after a move to the target.
        /// </summary>
        private void RestoreLinkedCells()
        {
            foreach (var i in mappings)
            {
                if (i.GetLinkedCell() != null)
                {
                    i.GetLinkedCell().CopyFrom(i.GetSource().GetRange());
                }
            }
        }
    }
}
