/*
 * Extension methods on Excel worksheets that rewrite formulas in cells, chart series and pivot
 * tables, collect chart objects, keep a sheet name unique within Excel's 31-character limit, and
 * read or write a per-sheet label and index held on an object reached by reflection. The label and
 * index helpers go through FormulaRepairer's reflective property and method calls, with member
 * names taken from the resource table, and FindLabelName is the lookup both label methods share.
 * ReplaceSheetsFrom in WorkbookExtensions copies each source sheet's label onto its copy by
 * position. ImportWorkbookContent runs ProcessPivotTables on every sheet after the sheets are
 * replaced.
 */
using WorkbookTools;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Logging;
using ExcelShapeHelpers;
using PivotTableExtensions;
using Reflection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;

namespace WorksheetTools
{
	/// <summary>
	/// Created. Worksheet Extensions.
	/// </summary>
	internal static class WorksheetExtensions
	{
		/// <summary>
		/// logger instance
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(typeof(WorksheetExtensions));

		/// <summary>
		/// Hands every pivot table on the sheet to PivotTableExtensionMethods.FixPivotFormulas; the
		/// worksheet is used without an argument check, so callers must pass a live one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ProcessPivotTables(this Excel.Worksheet worksheet)
		{
			foreach (Excel.PivotTable pivotTable in (Excel.PivotTables)worksheet.PivotTables(Missing.Value))
			{
				PivotTableExtensionMethods.FixPivotFormulas(pivotTable);
			}
		}

		/// <summary>
		/// Passes oldText and newText unchanged to ReplaceInPivot for each pivot table on the
		/// sheet, with no argument checks.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReplaceTextInPivotTables(this Excel.Worksheet worksheet, string oldText, string newText)
		{
			foreach (Excel.PivotTable pivotTable in (Excel.PivotTables)worksheet.PivotTables(Missing.Value))
			{
				PivotTableExtensionMethods.ReplaceInPivot(pivotTable, oldText, newText);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReplaceTextInChartFormulas(this Excel.Worksheet worksheet, string oldText, string newText)
		{
			ArgChecker.AssertArgNotNull(worksheet, StringResources.ResourceStrings.GetString(72204));
			ArgChecker.AssertArgNotNullOrEmpty(oldText, StringResources.ResourceStrings.GetString(72226));
			ArgChecker.AssertArgNotNullOrEmpty(newText, StringResources.ResourceStrings.GetString(72244));

			// Both texts get a suffix from the resource table before matching, so only occurrences
			// followed by the old suffix are changed, and each replacement carries the new suffix.
			oldText = oldText + StringResources.ResourceStrings.GetString(72262);
			newText = newText + StringResources.ResourceStrings.GetString(72268);
			foreach (Excel.ChartObject chartObject in worksheet.GetChartObjects())
			{
				foreach (Excel.Series series in ShapeChartExtensions.GetSeries(chartObject.Chart))
				{
					// Each series formula goes through StripBracketedSections first, then the
					// replacement runs on the result, and the string is written back even when
					// nothing matched.
					string str = series.Formula;
					str = FormulaRepairer.StripBracketedSections(str);
					str = str.Replace(oldText, newText);
					series.Formula = str;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ICollection<Excel.ChartObject> GetChartObjects(this Excel.Worksheet worksheet)
		{
			ArgChecker.AssertArgNotNull(worksheet, StringResources.ResourceStrings.GetString(72274));

			// ChartObjects called with no index can return either a single ChartObject or a
			// ChartObjects collection, so the result is normalised to a collection; any other
			// result yields an empty array.
			object result = worksheet.ChartObjects(Missing.Value);
			if (result is Excel.ChartObject)
			{
				return new Excel.ChartObject[] { (Excel.ChartObject)result };
			}

			Excel.ChartObjects objects = result as Excel.ChartObjects;
			if (objects != null)
			{
				List<Excel.ChartObject> list = new List<Excel.ChartObject>();
				foreach (Excel.ChartObject chartObject in objects)
				{
					list.Add(chartObject);
				}
				return list;
			}

			return new Excel.ChartObject[0];
		}

		/// <summary>
		/// Gets the cells of the worksheet that contain formulas.
		/// </summary>
		/// <param name="worksheet">The worksheet.</param>
		/// <returns>Returns the formula cells or null.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Excel.Range GetFormulaCells(this Excel.Worksheet worksheet)
		{
			Excel.Range usedRange = worksheet.UsedRange;

			// has to be true for this.SpecialCells to work
			if (usedRange != null && usedRange.Count > 0)
			{
				// SpecialCells raises a COM error when no cell in the range matches, and the empty
				// catch turns that into a null result.
				try
				{
					return usedRange.SpecialCells(Excel.XlCellType.xlCellTypeFormulas, Missing.Value);
				}
				catch
				{
				}
			}

			// no formula cells
			return null;
		}

		/// <summary>
		/// Gets the label of the sheet.
		/// </summary>
		/// <param name="worksheet">The worksheet.</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetSheetLabel(this Excel.Worksheet worksheet)
		{
			ArgChecker.AssertArgNotNull(worksheet, StringResources.ResourceStrings.GetString(72296));

			// Reads a collection-like object from the worksheet by reflection; FindLabelName
			// searches it, and the method returns null when no entry matches, otherwise the
			// matching entry's value property as a string.
			object names = FormulaRepairer.GetPropertyValue(worksheet, StringResources.ResourceStrings.GetString(72318), new object[0]);
			var labelName = FindLabelName(names);
			if (labelName == null)
			{
				return null;
			}

			return (string)FormulaRepairer.GetPropertyValue(labelName, StringResources.ResourceStrings.GetString(72354), new object[0]);
		}

		/// <summary>
		/// Gets the sheet index. 
		/// </summary>
		/// <param name="worksheet">The worksheet.</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetSheetIndex(this Excel.Worksheet worksheet)
		{
			ArgChecker.AssertArgNotNull(worksheet, StringResources.ResourceStrings.GetString(72368));

			// Reads an object from the worksheet by reflection and unboxes one of its properties
			// as int, so a value that is not a boxed int throws an InvalidCastException.
			object names = FormulaRepairer.GetPropertyValue(worksheet, StringResources.ResourceStrings.GetString(72390), new object[0]);
			object value = FormulaRepairer.GetPropertyValue(names, StringResources.ResourceStrings.GetString(72400), new object[0]);
			return (int)value;
		}

		/// <summary>
		/// Formulas to relative paths. 
		/// </summary>
		/// <param name="worksheet">The worksheet.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RewriteFormulaCells(this Excel.Worksheet worksheet)
		{
			ArgChecker.AssertArgNotNull(worksheet, StringResources.ResourceStrings.GetString(72414));

			Excel.Range formulaCells = worksheet.GetFormulaCells();
			if (formulaCells != null)
			{
				foreach (Excel.Range area in formulaCells.Areas)
				{
					// Formula is a single string for a one-cell area and a one-based
					// two-dimensional array for a larger area; for a 2x3 area the loops visit i
					// 1..2 and j 1..3, then the whole array is written back in one assignment.
					if (area.Formula is string)
					{
						area.Formula = FormulaRepairer.StripBracketedSections((string)area.Formula);
					}
					else
					{
						object[,] formulas = (object[,])area.Formula;
						for (int i = 1; i <= formulas.GetUpperBound(0); i++)
						{
							for (int j = 1; j <= formulas.GetUpperBound(1); j++)
							{
								formulas[i, j] = FormulaRepairer.StripBracketedSections((string)formulas[i, j]);
							}
						}
						area.Formula = formulas;
					}
				}
			}
		}

		/// <summary>
		/// Sets the label of the sheet.
		/// </summary>
		/// <param name="worksheet">The worksheet.</param>
		/// <param name="label">The label.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetSheetLabel(this Excel.Worksheet worksheet, string label)
		{
			ArgChecker.AssertArgNotNull(worksheet, StringResources.ResourceStrings.GetString(72436));
			ArgChecker.AssertArgNotNullOrEmpty(label, StringResources.ResourceStrings.GetString(72458));

			object csNames = FormulaRepairer.GetPropertyValue(worksheet, StringResources.ResourceStrings.GetString(72470), new object[0]);

			// An existing matching entry has its value overwritten; only when none is found is a
			// method invoked on the collection with a resource-defined name and the label, which
			// adds a new entry.
			var labelName = FindLabelName(csNames);
			if (labelName != null)
			{
				FormulaRepairer.SetPropertyValue(labelName, StringResources.ResourceStrings.GetString(72506), new object[] { label });
				return;
			}

			FormulaRepairer.InvokeMethod(csNames, StringResources.ResourceStrings.GetString(72520), new object[] { StringResources.ResourceStrings.GetString(72530), label });
		}

		/// <summary>
		/// Fixes the name of the sheet.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="name">The name.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string SetUniqueSheetName(this Excel.Worksheet sheet, string name)
		{
			ArgChecker.AssertArgNotNull(sheet, StringResources.ResourceStrings.GetString(72542));
			ArgChecker.AssertArgNotNullOrEmpty(name, StringResources.ResourceStrings.GetString(72564));
			// Names are cut to 31 characters, Excel's limit for sheet names.
			name = name.Length <= 31 ? name : name.Substring(0, 31);

			for (int i = 1; i < 50; i++)
			{
				try
				{
					sheet.Name = name;
					return name;
				}
				catch (Exception ex)
				{
					logger.DebugFormat(StringResources.ResourceStrings.GetString(72576), name, ex.Message);
					// After the first failure only, a name of 30 characters or fewer gets a
					// resource-defined suffix before the numbering below is applied.
					if (i == 1)
					{
						// this is generally because the string is exactly 31 chars
						name = name.Length <= 30 ? name + StringResources.ResourceStrings.GetString(72708) : name;
					}

					// Each failure drops the last character, or the last two from i = 10 on
					// because the counter then has two digits, and appends i; for example
					// "Report1" failing at i = 2 becomes "Report2", and "Report9" failing at i =
					// 10 becomes "Repor10".
					name = string.Concat(name.Substring(0, name.Length - (i < 10 ? 1 : 2)), i);
				}
			}

			// Reached after 49 failed attempts, with i running from 1 to 49.
			throw new InvalidOperationException(StringResources.ResourceStrings.GetString(72714));
		}

		/// <summary>
		/// Sets the sheet index.
		/// </summary>
		/// <param name="worksheet">The worksheet.</param>
		/// <param name="index">The index.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetSheetIndex(this Excel.Worksheet worksheet, int index)
		{
			ArgChecker.AssertArgNotNull(worksheet, StringResources.ResourceStrings.GetString(72778));

			// Writes the index by reflection into a property of an object read from the worksheet;
			// the value is not range-checked here.
			object names = FormulaRepairer.GetPropertyValue(worksheet, StringResources.ResourceStrings.GetString(72800), new object[0]);
			FormulaRepairer.SetPropertyValue(names, StringResources.ResourceStrings.GetString(72810), new object[] { index });
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static object FindLabelName(object names)
		{
			// Walks the collection by one-based index up to its Count, reading each entry through
			// an indexed property and returning the first whose name property equals a fixed
			// resource string; a count of zero or no match gives null.
			var count = (int)FormulaRepairer.GetPropertyValue(names, StringResources.ResourceStrings.GetString(72824), new object[0]);
			for (int i = 1; i <= count; i++)
			{
				object name = FormulaRepairer.GetPropertyValue(names, StringResources.ResourceStrings.GetString(72838), new object[] { i });
				string fullname = (string)FormulaRepairer.GetPropertyValue(name, StringResources.ResourceStrings.GetString(72850), new object[0]);
				if (fullname == StringResources.ResourceStrings.GetString(72862))
				{
					return name;
				}
			}

			return null;
		}
	}
}
