/*
 * Extension methods for Excel pivot tables through COM interop. They copy a pivot table to another
 * sheet and clear its body. They also rewrite its source data and calculated formulas with
 * FormulaRepairer.StripBracketedSections and optional text replacement. IsSamePivotTable compares
 * two tables by position, source and field settings. Each public method except IsSamePivotTable
 * checks its arguments with ArgChecker first.
 */
using System;
using JetBrains.Annotations;
using SolvaTra.Common.Utilities;
using System.Reflection;
using Reflection;
using Excel = Microsoft.Office.Interop.Excel;

namespace PivotTableExtensions
{
	internal static class PivotTableExtensionMethods
	{
		[NotNull]
		public static Excel.PivotTable CopyPivotToSheet(this Excel.PivotTable pivotTable, Excel.Worksheet otherWorksheet)
		{
			ArgChecker.AssertArgNotNull(pivotTable, StringResources.ResourceStrings.GetString(70870));
			ArgChecker.AssertArgNotNull(otherWorksheet, StringResources.ResourceStrings.GetString(70894));
			// TableRange2 includes page fields, unlike TableRange1. The copy is pasted at the same
			// row and column on the target sheet.
			Excel.Range tableRange = pivotTable.TableRange2;
			tableRange.Copy(otherWorksheet.Cells[tableRange.Row, tableRange.Column]);
			// The pasted copy is found by matching the pivot table name. If nothing matches, the
			// method throws.
			foreach (Excel.PivotTable pivotTable2 in (Excel.PivotTables)otherWorksheet.PivotTables(Missing.Value))
			{
				if (pivotTable2.Name == pivotTable.Name)
				{
					return pivotTable2;
				}
			}
			throw new Exception(StringResources.ResourceStrings.GetString(70916));
		}

		public static void ClearPivotTable([NotNull] this Excel.PivotTable pivotTable)
		{
			ArgChecker.AssertArgNotNull(pivotTable, StringResources.ResourceStrings.GetString(71024));
			// Only TableRange1 is cleared, so page-field cells above it stay in place.
			pivotTable.TableRange1.Clear();
		}

		public static void FixPivotFormulas([NotNull] this Excel.PivotTable pivotTable)
		{
			ArgChecker.AssertArgNotNull(pivotTable, StringResources.ResourceStrings.GetString(71048));
			// SourceData is rewritten only when it is a string. Other source kinds are left
			// untouched, but calculated formulas are still processed.
			if (pivotTable.SourceData is string)
			{
				pivotTable.SourceData = FormulaRepairer.StripBracketedSections((string)pivotTable.SourceData);
			}
			foreach (Excel.PivotFormula pivotFormula in pivotTable.PivotFormulas)
			{
				pivotFormula.Value = FormulaRepairer.StripBracketedSections(pivotFormula.Value);
			}
		}

		public static void ReplaceInPivot([NotNull] this Excel.PivotTable pivotTable, [NotNull] string findText, [NotNull] string replaceText)
		{
			ArgChecker.AssertArgNotNull(pivotTable, StringResources.ResourceStrings.GetString(71072));
			ArgChecker.AssertArgNotNullOrEmpty(findText, StringResources.ResourceStrings.GetString(71096));
			ArgChecker.AssertArgNotNullOrEmpty(replaceText, StringResources.ResourceStrings.GetString(71114));
			// The same resource suffix is appended to both search and replacement text before any
			// replacing.
			findText += StringResources.ResourceStrings.GetString(71132);
			replaceText += StringResources.ResourceStrings.GetString(71138);
			if (pivotTable.SourceData is string)
			{
				string text = (string)pivotTable.SourceData;
				text = FormulaRepairer.StripBracketedSections(text);
				// Brackets are stripped before the replace, so findText is matched against the
				// stripped text.
				text = text.Replace(findText, replaceText);
				pivotTable.SourceData = text;
			}
			foreach (Excel.PivotFormula pivotFormula in pivotTable.PivotFormulas)
			{
				string text2 = pivotFormula.Value;
				text2 = FormulaRepairer.StripBracketedSections(text2);
				text2 = text2.Replace(findText, replaceText);
				pivotFormula.Value = text2;
			}
		}

		public static bool IsSamePivotTable(this Excel.PivotTable view, Excel.PivotTable otherView)
		{
			// Two null tables count as the same. Exactly one null counts as different.
			if (view == null)
			{
				return otherView == null;
			}
			if (otherView == null)
			{
				return false;
			}
			// The top-left cell of TableRange1 and the worksheet name must match.
			if (view.TableRange1.Row != otherView.TableRange1.Row || view.TableRange1.Column != otherView.TableRange1.Column || ((Excel._Worksheet)view.TableRange1.Worksheet).Name != ((Excel._Worksheet)otherView.TableRange1.Worksheet).Name)
			{
				return false;
			}
			// Source strings are compared only when view's source is a string. If it is not,
			// otherView's source is never checked.
			if (view.SourceData is string)
			{
				if (!(otherView.SourceData is string))
				{
					return false;
				}
				if ((string)view.SourceData != (string)otherView.SourceData)
				{
					return false;
				}
			}
			Excel.PivotFields pivotFields = (Excel.PivotFields)view.PivotFields(Missing.Value);
			Excel.PivotFields pivotFields2 = (Excel.PivotFields)otherView.PivotFields(Missing.Value);
			if (pivotFields.Count != pivotFields2.Count)
			{
				return false;
			}
			// Fields are paired by position in the 1-based COM collection, not by name.
			for (int i = 1; i <= pivotFields.Count; i++)
			{
				Excel.PivotField pivotField = (Excel.PivotField)pivotFields.Item(i);
				Excel.PivotField pivotField2 = (Excel.PivotField)pivotFields2.Item(i);
				// An exception reading any property skips the remaining checks for that field
				// only. The loop then moves on to the next field, so that field counts as
				// matching.
				try
				{
					if (pivotField.AutoShowCount != pivotField2.AutoShowCount)
					{
						return false;
					}
					if (pivotField.AutoShowField != pivotField2.AutoShowField)
					{
						return false;
					}
					if (pivotField.AutoShowRange != pivotField2.AutoShowRange)
					{
						return false;
					}
					if (pivotField.AutoShowType != pivotField2.AutoShowType)
					{
						return false;
					}
					if (pivotField.AutoSortField != pivotField2.AutoSortField)
					{
						return false;
					}
					if (pivotField.AutoSortOrder != pivotField2.AutoSortOrder)
					{
						return false;
					}
					if (pivotField.Caption != pivotField2.Caption)
					{
						return false;
					}
					if (pivotField.DataType != pivotField2.DataType)
					{
						return false;
					}
					if (pivotField.LayoutBlankLine != pivotField2.LayoutBlankLine)
					{
						return false;
					}
					if (pivotField.SourceName != pivotField2.SourceName)
					{
						return false;
					}
					if (pivotField.SubtotalName != pivotField2.SubtotalName)
					{
						return false;
					}
				}
				catch
				{
				}
			}
			return true;
		}
	}
}
