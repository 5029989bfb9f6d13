/*
 * Keeps the add-in's hidden bookkeeping sheets in a workbook and starts the sheet copy run. On
 * construction it finds or creates a hidden ledger sheet marked in A1 and wraps it in a
 * SheetLedger. Run chooses where sheet status comes from, runs SheetCopier and stores its result
 * and sheet list for the getters. A separate hidden temporary sheet is created on first use, and
 * CreateStep hands out consecutive row blocks on it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Identity;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SheetLedgerAddIn;
using StringResources;
using WorksheetTools;
using Excel = Microsoft.Office.Interop.Excel;

namespace App.WorkbookSheets
{
	internal sealed class WorkbookSheetManager
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly Excel.Worksheet ledgerSheet;
		private readonly SheetLedger ledger;
		private readonly WorkbookHandle handle;
		private SheetRef tempSheet;
		private int nextRow = 1;
		private SheetResult resultSet;
		/// <summary>
		/// Both this field and resultSet stay null until Run has completed.
		/// </summary>
		private List<SheetRef> items;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public WorkbookSheetManager(WorkbookHandle handle)
		{
			ArgChecker.AssertArgNotNull(handle, ResourceStrings.GetString(60584));
			ArgChecker.AssertArgNotNull(handle.GetWorkbook(), ResourceStrings.GetString(60610));

			this.handle = handle;
			log.Info(ResourceStrings.GetString(60662));
			ledgerSheet = FindOrCreateLedgerSheet(handle.GetWorkbook());
			log.Info(ResourceStrings.GetString(60764));
			ledger = new SheetLedger(ledgerSheet);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SheetResult GetResultSet()
		{
			return resultSet;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<SheetRef> GetItems()
		{
			return items;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SheetRef GetTempSheet()
		{
			if (tempSheet == null)
			{
				log.Info(ResourceStrings.GetString(60816));
				// The new sheet is inserted before the current first sheet, so index 1 then refers
				// to it.
				handle.GetWorkbook().Worksheets.Add(handle.GetWorkbook().Worksheets[1]);
				tempSheet = new SheetRef((Excel.Worksheet)handle.GetWorkbook().Worksheets[1], handle);
				tempSheet.GetWorksheet().Visible = Excel.XlSheetVisibility.xlSheetHidden;
				WorksheetExtensions.SetUniqueSheetName(tempSheet.GetWorksheet(), ResourceStrings.GetString(60880));
			}

			return tempSheet;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Run(bool useFreshStatus)
		{
			log.Info(ResourceStrings.GetString(60920));

			IStatusProvider statusProvider;
			// A fresh run uses a new GUID-based status provider. Otherwise the status recorded in
			// the ledger sheet is reused.
			if (useFreshStatus)
			{
				statusProvider = new StatusProviders.GuidStatusProvider();
			}
			else
			{
				statusProvider = ledger;
			}

			var copier = new SheetCopier(handle, ledgerSheet, statusProvider);
			resultSet = copier.Execute();
			items = copier.GetSheets();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CellSpan CreateStep(int rowCount, int columnCount)
		{
			// Interlocked.Add returns the value after adding, so the block starts at end -
			// rowCount. For example, with nextRow at 1 and rowCount 3, end is 4, the block covers
			// rows 1 to 3, and the next call starts at row 4.
			int end = Interlocked.Add(ref nextRow, rowCount);
			return new CellSpan(GetTempSheet(), end - rowCount, rowCount, columnCount);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshTempSheet()
		{
			// This only re-reads an existing temp sheet by name. It does not create one.
			if (tempSheet != null)
			{
				tempSheet.SetWorksheet((Excel.Worksheet)handle.GetWorkbook().Worksheets[ResourceStrings.GetString(60974)]);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Excel.Worksheet FindOrCreateLedgerSheet(Excel.Workbook workbook)
		{
			foreach (Excel.Worksheet sheet in workbook.Worksheets)
			{
				// A ledger sheet needs both the name prefix and the marker in A1. Value2 of an
				// empty A1 is null, which Convert.ToString turns into an empty string.
				if (sheet.Name.StartsWith(ResourceStrings.GetString(61014))
					&& Convert.ToString(((Excel.Range)sheet.Cells[1, 1]).Value2).StartsWith(ResourceStrings.GetString(61032)))
				{
					return sheet;
				}
			}

			log.Info(ResourceStrings.GetString(61050));
			var ledgerSheet = (Excel.Worksheet)workbook.Worksheets.Add();
			ledgerSheet.Visible = Excel.XlSheetVisibility.xlSheetHidden;
			ledgerSheet.Name = ResourceStrings.GetString(61100);
			// A1 gets the marker text followed by a new GUID. The search loop above matches on
			// this marker when it looks for the sheet again.
			ledgerSheet.Cells[1, 1] = ResourceStrings.GetString(61134) + Guid.NewGuid().ToString(ResourceStrings.GetString(61152));
			return ledgerSheet;
		}
	}
}
