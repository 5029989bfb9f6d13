/*
 * Brings shape changes made in the destination workbook into the source workbook, using the
 * settings workbook as the baseline. Execute diffs both the source and the destination against the
 * baseline into SyncPlans. The source plan is used only for logging and for recording affected
 * sheets. Only the destination plan is applied: new shapes are copied into the counterpart source
 * sheet, changed shapes update their source twin unless that twin reports a conflict, and removed
 * shapes are deleted from the source. Conflicting edits are queued as ShapeCopyChoice entries in
 * Entries.
 */
using System;
using App.ShapeSheets;
using ExcelShapeHelpers;
using SolvaTra.Common.Logging;
using ShapeItems;
using StringResources;
using SyncPlans;
using WorkbookSessions;
using WorksheetModel;
using Excel = Microsoft.Office.Interop.Excel;

namespace WorkbookSync
{
    internal sealed class WorkbookSyncJob : Synchronization.SyncTaskBase
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public WorkbookSyncJob(WorkbookHandle source, WorkbookHandle destination, WorkbookHandle settings)
            : base(source, destination, settings)
        {
        }

        public override void Execute()
        {
            using (NDC.Push(ResourceStrings.Get(75618)))
            {
                // Successful is set only after every step returns, so an exception leaves the
                // operation marked unsuccessful.
                using (ODC operation = new ODC(ResourceStrings.Get(75644)))
                {
                    logger.Debug(ResourceStrings.Get(75670));
                    SyncPlan sourcePlan = BuildPlan(Source, Settings);
                    logger.Debug(ResourceStrings.Get(75710));
                    SyncPlan destinationPlan = BuildPlan(Destination, Settings);
                    logger.InfoFormat(ResourceStrings.Get(75756), sourcePlan, destinationPlan);
                    CollectAffectedSheets(sourcePlan, destinationPlan);
                    if (destinationPlan.GetCreated().Count > 0)
                    {
                        logger.InfoFormat(ResourceStrings.Get(75846), destinationPlan.GetCreated().Count);
                        CreateShapes(destinationPlan);
                    }
                    if (destinationPlan.GetModified().Count > 0)
                    {
                        logger.InfoFormat(ResourceStrings.Get(75918), destinationPlan.GetModified().Count);
                        ModifyShapes(destinationPlan);
                    }
                    if (destinationPlan.GetDeleted().Count > 0)
                    {
                        logger.InfoFormat(ResourceStrings.Get(75994), destinationPlan.GetDeleted().Count);
                        DeleteShapes(destinationPlan);
                    }
                    operation.Successful = true;
                }
            }
        }

        /// <summary>
        /// Created and modified items come only from sheets that exist on both sides, not new and
        /// not deleted. Deleted ids come from any baseline item absent from the current catalog,
        /// whatever its sheet's state.
        /// </summary>
        private static SyncPlan BuildPlan(WorkbookHandle current, WorkbookHandle baseline)
        {
            SyncPlan plan = new SyncPlan();
            foreach (ShapeItem item in current.GetCatalog().GetShapeItems())
            {
                if (item.GetSheet() != null && !item.GetSheet().IsNew() && !item.GetSheet().IsDeleted())
                {
                    ShapeItem baselineItem = baseline.GetCatalog().Find<ShapeItem>(item.GetId());
                    if (baselineItem == null)
                    {
                        plan.GetCreated().Add(item);
                    }
                    else if (!item.IsSameAs(baselineItem))
                    {
                        plan.GetModified().Add(item);
                        // Modified items are also flagged on the item itself, as well as being
                        // listed in the plan.
                        item.SetModified(true);
                    }
                }
            }
            foreach (ShapeItem baselineItem in baseline.GetCatalog().GetShapeItems())
            {
                ShapeItem currentItem = current.GetCatalog().Find<ShapeItem>(baselineItem.GetId());
                if (currentItem == null)
                {
                    plan.GetDeleted().Add(baselineItem.GetId());
                }
            }
            return plan;
        }

        /// <summary>
        /// Sheets touched by source edits and the counterpart sheets of destination creations and
        /// edits are added to the visited nodes. Items whose sheet has no counterpart are skipped.
        /// </summary>
        private void CollectAffectedSheets(SyncPlan sourcePlan, SyncPlan destinationPlan)
        {
            foreach (ShapeItem item in sourcePlan.GetModified())
            {
                GetVisitedNodes().Add(item.GetSheet());
            }
            foreach (ShapeItem item in destinationPlan.GetCreated())
            {
                if (item.GetSheet().GetCounterpart() != null)
                {
                    GetVisitedNodes().Add(item.GetSheet().GetCounterpart());
                }
            }
            foreach (ShapeItem item in destinationPlan.GetModified())
            {
                if (item.GetSheet().GetCounterpart() != null)
                {
                    GetVisitedNodes().Add(item.GetSheet().GetCounterpart());
                }
            }
        }

        private void CreateShapes(SyncPlan plan)
        {
            foreach (ShapeItem item in plan.GetCreated())
            {
                SheetRef targetSheet = item.GetSheet().GetCounterpart();
                // The shape is copied onto the counterpart sheet and wrapped under the same id.
                // Chart formulas are then repaired, given both the Source and Destination handles.
                Excel.Shape shape = ShapeChartExtensions.CopyShapeToSheet(item.GetShape(), targetSheet.GetWorksheet());
                ShapeItem copy = new ShapeItem(item.GetId(), targetSheet, shape);
                if (copy.HasChart())
                {
                    Reflection.FormulaRepairer.FixChartFormulas(copy.GetChart(), Source, Destination);
                }
            }
        }

        /// <summary>
        /// Destination items with no matching id in the source catalog are skipped.
        /// </summary>
        private void ModifyShapes(SyncPlan plan)
        {
            foreach (ShapeItem item in plan.GetModified())
            {
                ShapeItem sourceItem = Source.GetCatalog().Find<ShapeItem>(item.GetId());
                if (sourceItem != null)
                {
                    if (sourceItem.HasConflict())
                    {
                        Entries.Add(new ShapeCopyChoice(Source, sourceItem, item));
                    }
                    else
                    {
                        // Without a conflict, the source item takes the destination item's state
                        // directly.
                        sourceItem.UpdateFrom(item, null, true);
                    }
                }
            }
        }

        /// <summary>
        /// Ids whose shape no longer exists in the source catalog are ignored.
        /// </summary>
        private void DeleteShapes(SyncPlan plan)
        {
            foreach (string id in plan.GetDeleted())
            {
                ShapeItem item = Source.GetCatalog().Find<ShapeItem>(id);
                if (item != null)
                {
                    item.GetShape().Delete();
                }
            }
        }
    }
}
