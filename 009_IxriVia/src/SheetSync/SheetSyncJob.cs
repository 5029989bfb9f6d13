/*
 * Brings worksheets into line across three workbooks: a source, a destination and a settings
 * workbook that holds the last synced baseline. Execute runs four steps in a fixed order. First it
 * reconciles sheet renames across all three workbooks and rebuilds any catalog it touched. Next it
 * copies sheets that are new in the destination into the source. Last it handles sheets deleted on
 * either side. A deleted sheet whose cells still differ from the baseline is not dropped silently;
 * it becomes a SheetVisibilityChoice in Entries for a later decision.
 */
using System;
using App.SheetVisibility;
using CellAddresses;
using SolvaTra.Common.Logging;
using StringResources;
using WorkbookSessions;
using WorksheetModel;
using Excel = Microsoft.Office.Interop.Excel;

namespace SheetSync
{
    internal sealed class SheetSyncJob : Synchronization.SyncTaskBase
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public SheetSyncJob(WorkbookHandle source, WorkbookHandle destination, WorkbookHandle settings)
            : base(source, destination, settings)
        {
        }

        public override void Execute()
        {
            logger.Debug(ResourceStrings.Get(76070));
            SyncSheetNames();
            logger.Debug(ResourceStrings.Get(76124));
            CopyNewSheets();
            logger.Debug(ResourceStrings.Get(76178));
            HandleDeletedSourceSheets();
            logger.Debug(ResourceStrings.Get(76248));
            HandleDeletedDestinationSheets();
        }

        /// <summary>
        /// For each source sheet whose name differs from its counterpart, the baseline name decides
        /// which side was renamed. Example: baseline "Q1", source "Q1", destination "Sales" means
        /// the source still matches the baseline, so the source is renamed to "Sales" and the
        /// baseline then follows.
        /// </summary>
        private void SyncSheetNames()
        {
            bool sourceChanged = false;
            bool destinationChanged = false;
            bool settingsChanged = false;
            foreach (SheetRef sheet in Source.GetSheets())
            {
                if (sheet.GetCounterpart() != null && sheet.GetName() != sheet.GetCounterpart().GetName())
                {
                    if (sheet.GetName() != sheet.GetBaseline().GetName())
                    {
                        destinationChanged = true;
                        sheet.GetCounterpart().Rename(sheet.GetName());
                    }
                    else
                    {
                        sourceChanged = true;
                        sheet.Rename(sheet.GetCounterpart().GetName());
                    }
                    // This is checked after the rename, so it compares against the name the sheet
                    // now has.
                    if (sheet.GetName() != sheet.GetBaseline().GetName())
                    {
                        settingsChanged = true;
                        sheet.GetBaseline().Rename(sheet.GetName());
                    }
                }
            }
            // A second pass aligns baselines even where source and counterpart already agree, such
            // as when both sides were renamed the same way or the sheet has no counterpart.
            foreach (SheetRef sheet in Source.GetSheets())
            {
                if (sheet.GetBaseline() != null && sheet.GetName() != sheet.GetBaseline().GetName())
                {
                    settingsChanged = true;
                    sheet.GetBaseline().Rename(sheet.GetName());
                }
            }
            // A catalog is cleared and rebuilt only when one of its workbook's sheets was renamed,
            // so its contents reflect the new names.
            if (sourceChanged)
            {
                Source.GetCatalog().Clear();
                Source.GetCatalog().Rebuild(false);
                Source.GetCatalog().Rebuild(true);
            }
            if (destinationChanged)
            {
                Destination.GetCatalog().Clear();
                Destination.GetCatalog().Rebuild(false);
                Destination.GetCatalog().Rebuild(true);
            }
            if (settingsChanged)
            {
                Settings.GetCatalog().Clear();
                Settings.GetCatalog().Rebuild(false);
                Settings.GetCatalog().Rebuild(true);
            }
        }

        private void CopyNewSheets()
        {
            foreach (SheetRef sheet in Destination.GetSheets())
            {
                if (sheet.IsNew())
                {
                    CopyIntoSource(sheet);
                }
            }
        }

        /// <summary>
        /// Places a copy of a destination sheet after the last visible source sheet and returns it.
        /// </summary>
        private Excel.Worksheet CopyIntoSource(SheetRef sheet)
        {
            Excel.Worksheet lastSheet = WorkbookTools.WorkbookExtensions.GetLastVisibleSheet(Source.GetWorkbook());
            ((Excel._Worksheet)sheet.GetWorksheet()).Copy(Type.Missing, lastSheet);
            // The new sheet is located as the one immediately after lastSheet, because Copy does
            // not return it.
            Excel.Worksheet copy = (Excel.Worksheet)((Excel._Worksheet)lastSheet).Next;
            WorksheetTools.WorksheetExtensions.SetSheetLabel(copy, WorksheetTools.WorksheetExtensions.GetSheetLabel(sheet.GetWorksheet()));
            WorksheetTools.WorksheetExtensions.RewriteFormulaCells(copy);
            // Excel may give the copy a different name from the original, so pivot table text that
            // names the original sheet is rewritten to the copy's actual name.
            WorksheetTools.WorksheetExtensions.ReplaceTextInPivotTables(copy, sheet.GetName(), ((Excel._Worksheet)copy).Name);
            return copy;
        }

        /// <summary>
        /// A sheet deleted from the source is removed outright only when none of its cells differ
        /// from the baseline. Otherwise a choice entry is queued and the sheet is left in place.
        /// </summary>
        private void HandleDeletedSourceSheets()
        {
            foreach (SheetRef sheet in Source.GetSheets())
            {
                if (sheet.IsDeleted())
                {
                    if (HasUnsyncedChanges(sheet))
                    {
                        Entries.Add(new SheetVisibilityChoice(Source, sheet, false));
                    }
                    else
                    {
                        ((Excel._Worksheet)sheet.GetWorksheet()).Delete();
                    }
                }
            }
        }

        /// <summary>
        /// A sheet deleted in the destination that still has differences is copied back into the
        /// source and offered as a choice with the flag true. Deleted sheets without differences
        /// are left alone.
        /// </summary>
        private void HandleDeletedDestinationSheets()
        {
            foreach (SheetRef sheet in Destination.GetSheets())
            {
                if (sheet.IsDeleted() && HasUnsyncedChanges(sheet))
                {
                    Excel.Worksheet copy = CopyIntoSource(sheet);
                    Entries.Add(new SheetVisibilityChoice(Source, new SheetRef(copy, Source), true));
                }
            }
        }

        /// <summary>
        /// Returns true at the first cell address on this sheet that is missing from the settings
        /// catalog or differs from its baseline. A sheet with no addresses yields false.
        /// </summary>
        private bool HasUnsyncedChanges(SheetRef sheet)
        {
            foreach (CellAddress address in sheet.GetOwner().GetCatalog().GetCellAddresses())
            {
                if (address.GetSheet() == sheet)
                {
                    CellAddress baselineAddress = Settings.GetCatalog().Find<CellAddress>(address.GetId());
                    if (baselineAddress == null || !address.IsSameAs(baselineAddress))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
