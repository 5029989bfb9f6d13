/*
 * Compares pivot items from the source and the destination workbook against the settings workbook,
 * then applies the destination's differences. Execute builds a plan for each workbook with
 * BuildPlan, records affected sheets in VisitedNodes, and then adds, updates and removes pivots in
 * that order. Each step runs only when its list is non-empty. New pivots are copied onto
 * counterpart sheets; changed and removed ones act on the Source workbook's items of the same
 * name.
 */
using System;
using SolvaTra.Common.Logging;
using PivotTableExtensions;
using Reflection;
using StringResources;
using SyncModel;
using SyncPlanning;
using Synchronization;
using WorkbookSessions;
using WorksheetModel;
using Excel = Microsoft.Office.Interop.Excel;

namespace PivotSync
{
	/// <summary>
	/// Synchronizes the pivot tables between the workbooks of a merge.
	/// </summary>
	internal sealed class PivotSyncTask : SyncTaskBase
	{
		private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public PivotSyncTask(WorkbookHandle source, WorkbookHandle settings, WorkbookHandle destination)
			: base(source, settings, destination)
		{
		}

		public override void Execute()
		{
			using (NDC.Push(ResourceStrings.GetString(73250)))
			using (ODC op = new ODC(ResourceStrings.GetString(73274)))
			{
				_logger.Debug(ResourceStrings.GetString(73298));
				SyncPlan sourcePlan = BuildPlan(Source, Settings);
				_logger.Debug(ResourceStrings.GetString(73338));
				// The source plan only feeds CollectAffectedSheets and the log; just the
				// destination plan's lists are applied below.
				SyncPlan destinationPlan = BuildPlan(Destination, Settings);
				_logger.InfoFormat(ResourceStrings.GetString(73384), sourcePlan, destinationPlan);
				CollectAffectedSheets(sourcePlan, destinationPlan);
				if (destinationPlan.Added.Count > 0)
				{
					_logger.InfoFormat(ResourceStrings.GetString(73474), destinationPlan.Added.Count);
					AddPivots(destinationPlan);
				}
				if (destinationPlan.Changed.Count > 0)
				{
					_logger.InfoFormat(ResourceStrings.GetString(73558), destinationPlan.Changed.Count);
					UpdatePivots(destinationPlan);
				}
				if (destinationPlan.Removed.Count > 0)
				{
					_logger.InfoFormat(ResourceStrings.GetString(73646), destinationPlan.Removed.Count);
					RemovePivots(destinationPlan);
				}
				// Reached only when no step throws, so an exception leaves the operation unmarked
				// as successful.
				op.Successful = true;
			}
		}

		/// <summary>
		/// Compares the pivot items of a workbook with those of a reference workbook.
		/// </summary>
		private static SyncPlan BuildPlan(WorkbookHandle workbook, WorkbookHandle reference)
		{
			SyncPlan plan = new SyncPlan();
			foreach (SyncItem item in workbook.Items.GetAll())
			{
				// Items on hidden or deleted sheets, or with no sheet, are neither Added nor
				// Changed.
				if (item.Sheet != null && !item.Sheet.IsHidden && !item.Sheet.IsDeleted())
				{
					SyncItem other = reference.Items.Find<SyncItem>(item.Name);
					if (other == null)
					{
						plan.Added.Add(item);
					}
					else if (!item.IsEqualTo(other))
					{
						plan.Changed.Add(item);
						// Besides listing it, the item itself is flagged as changed.
						item.MarkChanged(true);
					}
				}
			}
			foreach (SyncItem item in reference.Items.GetAll())
			{
				// This lookup covers all workbook items, hidden-sheet ones included, so they never
				// count as Removed.
				SyncItem other = workbook.Items.Find<SyncItem>(item.Name);
				if (other == null)
				{
					plan.Removed.Add(item.Name);
				}
			}
			return plan;
		}

		private void CollectAffectedSheets(SyncPlan sourcePlan, SyncPlan destinationPlan)
		{
			foreach (SyncItem item in sourcePlan.Changed)
			{
				// Changed source items add their own sheet, while destination items add their
				// sheet's counterpart.
				VisitedNodes.Add(item.Sheet);
			}
			foreach (SyncItem item in destinationPlan.Added)
			{
				// Items whose sheet has no counterpart are skipped here and in AddPivots.
				if (item.Sheet.Counterpart != null)
				{
					VisitedNodes.Add(item.Sheet.Counterpart);
				}
			}
			foreach (SyncItem item in destinationPlan.Changed)
			{
				if (item.Sheet.Counterpart != null)
				{
					VisitedNodes.Add(item.Sheet.Counterpart);
				}
			}
		}

		private void AddPivots(SyncPlan plan)
		{
			foreach (SyncItem item in plan.Added)
			{
				SheetRef target = item.Sheet.Counterpart;
				if (target == null)
				{
					continue;
				}
				// The destination item's pivot is copied to the counterpart worksheet, and its
				// source data is then adjusted between Source and Destination.
				Excel.PivotTable pivot = PivotTableExtensionMethods.CopyPivotToSheet(item.PivotTable, target.Worksheet);
				FormulaRepairer.FixPivotSourceData(pivot, Source, Destination);
			}
		}

		private void UpdatePivots(SyncPlan plan)
		{
			foreach (SyncItem item in plan.Changed)
			{
				SyncItem sourceItem = Source.Items.Find<SyncItem>(item.Name);
				// Source items that are missing or locked are left unchanged.
				if (sourceItem != null && !sourceItem.IsLocked)
				{
					sourceItem.Update(item, null, true);
				}
			}
		}

		private void RemovePivots(SyncPlan plan)
		{
			foreach (string name in plan.Removed)
			{
				SyncItem sourceItem = Source.Items.Find<SyncItem>(name);
				// The pivot is cleared, not deleted; a name missing from Source is skipped.
				if (sourceItem != null)
				{
					PivotTableExtensionMethods.ClearPivotTable(sourceItem.PivotTable);
				}
			}
		}
	}
}
