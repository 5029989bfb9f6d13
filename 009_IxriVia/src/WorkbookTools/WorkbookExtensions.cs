using WorkbookTools;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using WorksheetTools;
using Excel = Microsoft.Office.Interop.Excel;

namespace WorkbookTools
{
	/// <summary>
	/// Created. OfficeTools.Excel.Workbook Utilities.
	/// </summary>
	internal static class WorkbookExtensions
	{
		/// <summary>
		/// logger instance
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(typeof(WorkbookExtensions));

		/// <summary>
		/// Makes the workbook visible.
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <param name="visible">if set to <c>true</c> [visible].</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetWindowVisible(this Excel.Workbook workbook, bool visible)
		{
			// Excel collections are 1-based, so Windows[1] is the workbook's first window; this
			// throws if the workbook has no window.
			ArgChecker.AssertArgNotNull(workbook, StringResources.ResourceStrings.GetString(71836));
			workbook.Windows[1].Visible = visible;
		}

		/// <summary>
		/// Activates a neighbouring worksheet and then the active worksheet again. 
		/// </summary>
		/// <param name="application">The application.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ActivateNeighbourSheet(this Excel.Application application)
		{
			// Switching to a neighbour and back makes Excel redraw the active sheet; the user ends
			// up on the same sheet as before.
			ArgChecker.AssertArgNotNull(application, StringResources.ResourceStrings.GetString(71856));

			// Failures are only logged as warnings, so a redraw that cannot happen never stops the
			// caller.
			try
			{
				Excel.Worksheet worksheet = application.ActiveSheet as Excel.Worksheet;
				if (worksheet != null)
				{
					Excel.Worksheet next = worksheet.Next as Excel.Worksheet;
					Excel.Worksheet previous = worksheet.Previous as Excel.Worksheet;
					if (next != null)
					{
						next.Activate();
					}
					else
					{
						// Previous is only tried when there is no next sheet; a workbook with a
						// single sheet activates only that sheet again.
						if (previous != null)
						{
							previous.Activate();
						}
					}

					worksheet.Activate();
				}
			}
			catch (Exception ex)
			{
				logger.WarnFormat(StringResources.ResourceStrings.GetString(71882), ex, ex.Message);
			}
		}

		/// <summary>
		/// Gets the last visible worksheet in a workbook. 
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Excel.Worksheet GetLastVisibleSheet(this Excel.Workbook workbook)
		{
			ArgChecker.AssertArgNotNull(workbook, StringResources.ResourceStrings.GetString(71964));

			// Walks from the last index down to 1, so the first visible sheet found is the last
			// one in tab order.
			for (int i = workbook.Worksheets.Count; i > 0; i--)
			{
				Excel.Worksheet worksheet = (Excel.Worksheet)workbook.Worksheets[i];
				if (worksheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
				{
					return worksheet;
				}
			}

			// Reached when every sheet is hidden or very hidden.
			throw new Exception(StringResources.ResourceStrings.GetString(71984));
		}

		/// <summary>
		/// Replaces the worksheets of the workbook with those of a workbook file and fixes their pivot tables. 
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <param name="path">The workbook file.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ImportWorkbookContent(this Excel._Workbook workbook, string path)
		{
			ArgChecker.AssertArgNotNull(workbook, StringResources.ResourceStrings.GetString(72066));
			ArgChecker.AssertArgNotNullOrEmpty(path, StringResources.ResourceStrings.GetString(72086));

			using (var temp = new SolvaTra.AddinCommon.OfficeDocumentHelper.WorkbookHandler(workbook.Application, path, false, true))
			{
				workbook.ReplaceSheetsFrom(temp.Workbook);
			}

			// Pivot tables are fixed only after the temporary source has been disposed.
			foreach (Excel.Worksheet worksheet in workbook.Worksheets)
			{
				worksheet.ProcessPivotTables();
			}
		}

		/// <summary>
		/// Replaces all worksheets of the workbook with copies of the worksheets of the source workbook. 
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <param name="source">The source workbook.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReplaceSheetsFrom(this Excel._Workbook workbook, Excel._Workbook source)
		{
			ArgChecker.AssertArgNotNull(workbook, StringResources.ResourceStrings.GetString(72124));
			ArgChecker.AssertArgNotNull(source, StringResources.ResourceStrings.GetString(72144));

			// Excel will not delete the last sheet of a workbook, so a placeholder is added first
			// to keep the workbook non-empty while the old sheets go.
			workbook.Worksheets.Add(workbook.Worksheets[1], Missing.Value, Missing.Value, Missing.Value);
			Excel.Worksheet tempWorksheet = (Excel.Worksheet)workbook.Worksheets[1];
			// The random suffix keeps the placeholder's name from clashing with a sheet name that
			// is copied in later.
			tempWorksheet.Name = StringResources.ResourceStrings.GetString(72174) + Guid.NewGuid().ToString(StringResources.ResourceStrings.GetString(72198)).Substring(20, 10);

			foreach (Excel.Worksheet worksheet in workbook.Worksheets)
			{
				if (worksheet != tempWorksheet)
				{
					// A very hidden sheet cannot be deleted, so each sheet is made visible before
					// it is removed.
					worksheet.Visible = Excel.XlSheetVisibility.xlSheetVisible;
					worksheet.Delete();
				}
			}

			var historyWorksheets = new List<Excel.Worksheet>();
			foreach (Excel.Worksheet historyWorksheet in source.Worksheets)
			{
				// Very hidden sheets are lowered to hidden for the copy and restored afterwards,
				// in the source and in the copies.
				if (historyWorksheet.Visible == Excel.XlSheetVisibility.xlSheetVeryHidden)
				{
					historyWorksheet.Visible = Excel.XlSheetVisibility.xlSheetHidden;
					historyWorksheets.Add(historyWorksheet);
				}
			}

			// The copies are inserted before the placeholder, so they keep the source order
			// starting at index 1.
			source.Worksheets.Copy(tempWorksheet, Missing.Value);

			foreach (Excel.Worksheet hiddenWorksheet in historyWorksheets)
			{
				hiddenWorksheet.Visible = Excel.XlSheetVisibility.xlSheetVeryHidden;
				((Excel.Worksheet)workbook.Worksheets[hiddenWorksheet.Name]).Visible = Excel.XlSheetVisibility.xlSheetVeryHidden;
			}

			// The placeholder is deleted only once the copied sheets are in place.
			tempWorksheet.Delete();

			// This relies on the source and the target now holding the same sheets in the same
			// order, with matching indexes.
			for (int i = 1; i <= workbook.Worksheets.Count; i++)
			{
				string label = ((Excel.Worksheet)source.Worksheets[i]).GetSheetLabel();
				// Only sheets that carry a label get one; a null label means the source sheet had
				// none.
				if (label != null)
				{
					((Excel.Worksheet)workbook.Worksheets[i]).SetSheetLabel(label);
				}
			}
		}
	}
}
