/*
 * Helpers for moving Excel content between two workbook sessions. The main paths are chart series
 * formulas and pivot source data. Each is first stripped of bracketed sections by
 * StripBracketedSections. Then regex matches are rewritten by FixReference, which looks up each
 * referenced cell by sheet, row and column in the other workbook's model. It then finds the cell
 * with the same id in this workbook and writes that cell's position back. Smaller helpers convert
 * column letters, format addresses, make temp copies of files and workbooks, and call members by
 * name through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using System.Windows.Forms;
using ExcelShapeHelpers;
using Excel = Microsoft.Office.Interop.Excel;

namespace Reflection
{
	[UsedImplicitly]
	internal static class FormulaRepairer
	{
		/// <summary>
		/// The three regexes and the logger are built once, when the class is first used.
		/// </summary>
		static FormulaRepairer()
		{
			Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			FirstSeriesRegex = new Regex(StringResources.ResourceStrings.GetString(70240));
			SecondSeriesRegex = new Regex(StringResources.ResourceStrings.GetString(70344));
			PivotSourceRegex = new Regex(StringResources.ResourceStrings.GetString(70454));
		}

		/// <summary>
		/// Any failure to clear the clipboard is swallowed.
		/// </summary>
		public static void ClearClipboard()
		{
			try
			{
				Clipboard.Clear();
			}
			catch
			{
			}
		}

		public static string CopyToTempFile([NotNull] string srcPath)
		{
			ArgChecker.AssertArgNotNullOrEmpty(srcPath, StringResources.ResourceStrings.GetString(70558));
			string tempFilePathByBase = TempFileHandler.GetTempFilePathByBase(srcPath);
			// File.Copy throws if the temp path already exists.
			File.Copy(srcPath, tempFilePathByBase);
			return tempFilePathByBase;
		}

		public static string ColumnIndexToLetters(int columnNumber)
		{
			string text = string.Empty;
			while (columnNumber > 0)
			{
				// Bijective base 26 with no zero digit. For 28: (27 % 26) = 1 gives 'B', and 27 /
				// 26 = 1 gives 'A', so the result is "AB". Zero or a negative number returns an
				// empty string.
				text = (char)(65 + (columnNumber - 1) % 26) + text;
				columnNumber = (columnNumber - 1) / 26;
			}
			return text;
		}

		public static int LettersToColumnIndex([NotNull] string address)
		{
			int num = 0;
			int i = 0;
			int length = address.Length;
			while (i < length)
			{
				// Inverse of ColumnIndexToLetters for uppercase letters: "AB" gives 1*26 + 2 = 28.
				// Other characters are not checked.
				num = num * 26 + (address[i] - 'A' + 1);
				i++;
			}
			return num;
		}

		[NotNull]
		public static string FormatCellReference(int row, int column)
		{
			return string.Format(StringResources.ResourceStrings.GetString(70578), ColumnIndexToLetters(column), row);
		}

		public static void FixChartFormulas([NotNull] Excel.Chart chart, WorkbookSessions.WorkbookHandle myDevWorkbook, [NotNull] WorkbookSessions.WorkbookHandle otherDevWorkbook)
		{
			// Each assignment to series.Formula writes through to Excel, and the next step reads
			// it back.
			foreach (Excel.Series series in ShapeChartExtensions.GetSeries(chart))
			{
				series.Formula = StripBracketedSections(series.Formula);
				series.Formula = FirstSeriesRegex.Replace(series.Formula, (Match match) => FixReference(match, myDevWorkbook, otherDevWorkbook));
				series.Formula = SecondSeriesRegex.Replace(series.Formula, (Match match) => FixReference(match, myDevWorkbook, otherDevWorkbook));
			}
		}

		public static void FixPivotSourceData([NotNull] Excel.PivotTable pivotTable, WorkbookSessions.WorkbookHandle myDevWorkbook, [NotNull] WorkbookSessions.WorkbookHandle otherDevWorkbook)
		{
			// The cast fails for a non-string SourceData.
			string sourceData = (string)pivotTable.SourceData;
			sourceData = StripBracketedSections(sourceData);
			sourceData = PivotSourceRegex.Replace(sourceData, (Match match) => FixReference(match, myDevWorkbook, otherDevWorkbook));
			pivotTable.SourceData = sourceData;
		}

		[NotNull]
		public static Excel.Range GetRangeBetween(WorkbookSessions.WorkbookHandle wb, CellAddress topLeft, CellAddress bottomRight)
		{
			try
			{
				// The size comes from the corner difference: rows 2–5 and columns 3–4 give a 4 × 2
				// range. Only topLeft's sheet name is used.
				return wb.GetSheet(topLeft.GetSheetName()).GetCell(topLeft.GetRow(), topLeft.GetColumn()).get_Resize(bottomRight.GetRow() - topLeft.GetRow() + 1, bottomRight.GetColumn() - topLeft.GetColumn() + 1);
			}
			catch (Exception innerException)
			{
				// Any failure is rethrown with both corners in the message and the original error
				// kept as inner exception.
				throw new Exception(string.Format(StringResources.ResourceStrings.GetString(70594), topLeft, bottomRight), innerException);
			}
		}

		[NotNull]
		public static string FormatRangeAddress([NotNull] CellAddress topLeft, CellAddress bottomRight = null)
		{
			ArgChecker.AssertArgNotNull(topLeft, StringResources.ResourceStrings.GetString(70664));
			// Only row and column go into the text. The sheet name is left out.
			if (bottomRight != null && topLeft != bottomRight)
			{
				return string.Format(StringResources.ResourceStrings.GetString(70678), FormatCellReference(topLeft.GetRow(), topLeft.GetColumn()), FormatCellReference(bottomRight.GetRow(), bottomRight.GetColumn()));
			}
			return FormatCellReference(topLeft.GetRow(), topLeft.GetColumn());
		}

		[NotNull]
		public static string SaveWorkbookCopy([NotNull] Excel.Workbook wb)
		{
			ArgChecker.AssertArgNotNull(wb, StringResources.ResourceStrings.GetString(70696));
			string fullName = wb.FullName;
			string text = (string.IsNullOrEmpty(fullName)) ? null : Path.GetExtension(fullName);
			// The extension is kept if it matches the resource extension, ignoring case. Otherwise
			// it is chosen from the workbook's FileFormat.
			if (text == null || !text.Equals(StringResources.ResourceStrings.GetString(70716), StringComparison.OrdinalIgnoreCase))
			{
				text = ((wb.FileFormat == Excel.XlFileFormat.xlOpenXMLWorkbook) ? StringResources.ResourceStrings.GetString(70738) : StringResources.ResourceStrings.GetString(70728));
			}
			string tempFilePath = TempFileHandler.GetTempFilePath(text, true);
			wb.SaveCopyAs(tempFilePath);
			return tempFilePath;
		}

		[NotNull]
		public static string StripBracketedSections(string source)
		{
			int i = 0;
			int num = 0;
			// Removes each section from the first '[' through the next ']', repeating until none
			// is left; "a[x]b[y]c" becomes "abc". A '[' with no ']' after it ends the loop and is
			// kept.
			while (i >= 0 && num >= 0)
			{
				i = source.IndexOf('[');
				if (i >= 0)
				{
					num = source.IndexOf(']', i);
					if (num > i)
					{
						// When '[' follows a backslash, removal starts just after the last single
						// quote before it, or at index 1 if there is none. The start therefore
						// moves left of the bracket.
						if (i > 0 && source[i - 1] == '\\')
						{
							for (int num2 = source.LastIndexOf('\'', i); num2 > 0; num2 = source.LastIndexOf('\'', num2 - 1))
							{
								if (num2 <= 0 || source[num2 - 1] != '\\')
								{
									break;
								}
							}
							i = ((source.LastIndexOf('\'', i) > 0) ? (source.LastIndexOf('\'', i) + 1) : 1);
						}
						source = source.Remove(i, num - i + 1);
					}
				}
			}
			return source;
		}

		/// <summary>
		/// Calls a public member by name on the object's runtime type, passing args as arguments.
		/// </summary>
		public static object GetPropertyValue(object obj, [NotNull] string property, params object[] args)
		{
			return obj.GetType().InvokeMember(property, BindingFlags.Public | BindingFlags.GetProperty, null, obj, args);
		}

		public static void InvokeMethod(object obj, [NotNull] string method, params object[] args)
		{
			obj.GetType().InvokeMember(method, BindingFlags.Public | BindingFlags.InvokeMethod, null, obj, args);
		}

		public static void SetPropertyValue(object obj, [NotNull] string property, params object[] args)
		{
			obj.GetType().InvokeMember(property, BindingFlags.Public | BindingFlags.SetProperty, null, obj, args);
		}

		[NotNull]
		private static string FixReference(Match match, WorkbookSessions.WorkbookHandle myDevWorkbook, WorkbookSessions.WorkbookHandle otherDevWorkbook)
		{
			string text = match.Value;
			try
			{
				// The part for groups 4–5 runs before the part for groups 2–3. Both parts take
				// offsets from the original match, so later positions are edited first. If the
				// second call throws, the edits from the first are kept, and the warning is
				// logged.
				text = FixReferencePart(text, match, 4, myDevWorkbook, otherDevWorkbook);
				text = FixReferencePart(text, match, 2, myDevWorkbook, otherDevWorkbook);
			}
			catch (Exception ex)
			{
				Log.Warn(StringResources.ResourceStrings.GetString(70750), ex);
			}
			return text;
		}

		/// <summary>
		/// Group 1 holds the sheet name; startRowGroupIndex holds the column letters and the next
		/// group the row number. Edits run row, then column, then sheet, right to left in the text,
		/// so offsets taken from the match stay correct. The sheet is rewritten only by the part
		/// for group 2, which runs last.
		/// </summary>
		[NotNull]
		private static string FixReferencePart(string text, Match match, int startRowGroupIndex, [NotNull] WorkbookSessions.WorkbookHandle myDevWorkbook, [NotNull] WorkbookSessions.WorkbookHandle otherDevWorkbook)
		{
			Group group = match.Groups[1];
			Group group2 = match.Groups[startRowGroupIndex];
			Group group3 = match.Groups[startRowGroupIndex + 1];
			string fileName = group.Value.Replace(StringResources.ResourceStrings.GetString(70842), StringResources.ResourceStrings.GetString(70850));
			int column = LettersToColumnIndex(group2.Value);
			// int.Parse throws on a non-numeric row, which FixReference catches.
			int row = int.Parse(group3.Value);
			// If either lookup returns null, the text is returned unchanged.
			CellAddress sourceCell = otherDevWorkbook.GetModel().FindCell(fileName, row, column);
			if (sourceCell != null)
			{
				CellAddress targetCell = myDevWorkbook.GetModel().FindById<CellAddress>(sourceCell.GetId());
				if (targetCell != null)
				{
					if (targetCell.GetRow() != sourceCell.GetRow())
					{
						// Offsets are relative to match.Index because text holds only the matched
						// substring.
						text = text.Remove(group3.Index - match.Index, group3.Length).Insert(group3.Index - match.Index, targetCell.GetRow().ToString());
					}
					if (targetCell.GetColumn() != sourceCell.GetColumn())
					{
						text = text.Remove(group2.Index - match.Index, group2.Length).Insert(group2.Index - match.Index, ColumnIndexToLetters(targetCell.GetColumn()));
					}
					if (startRowGroupIndex == 2 && targetCell.GetSheetName() != sourceCell.GetSheetName())
					{
						text = text.Remove(group.Index - match.Index, group.Length).Insert(group.Index - match.Index, targetCell.GetSheetName().Replace(StringResources.ResourceStrings.GetString(70856), StringResources.ResourceStrings.GetString(70862)));
					}
				}
			}
			return text;
		}

		/// <summary>
		/// Excel's error text for an invalid reference.
		/// </summary>
		[NotNull]
		public const string ErrorRefText = "#REF!";

		/// <summary>
		/// Patterns come from resource strings. Groups 1 to 5 are read by FixReferencePart.
		/// </summary>
		[NotNull]
		private static readonly Regex FirstSeriesRegex;

		[NotNull]
		private static readonly Regex SecondSeriesRegex;

		[NotNull]
		private static readonly Regex PivotSourceRegex;

		private static readonly ILog Log;
	}
}
