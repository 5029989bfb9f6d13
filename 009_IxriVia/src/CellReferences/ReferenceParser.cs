/*
 * Converts dev-data references to formula text and parses such text back into references. The
 * Format methods fill the ParserUtils templates with the sheet name (single quotes escaped), a
 * position, an operator character and the reference's Uid. ParseReference finds the last operator
 * and the id after it, then passes the formula to the cell, row-range or column-range parser
 * according to that operator. Each of those parsers calls GetWorksheetName to get the sheet name
 * and the '!' that ends it. It then reads the position between '!' and the operator and looks the
 * sheet up by name in the given list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriVia.Merge.Excel.DevData;
using Reflection;

namespace CellReferences
{
	internal static class ReferenceParser
	{
		/// <summary>
		/// ParseReference reads '+' as a cell, '-' as a row range and '*' as a column range;
		/// FormatRowReference writes '*' or '-' to match.
		/// </summary>
		private static readonly char[] OperatorChars = { '+', '-', '*' };

		public static String FormatRowReference(RowReference rowReference)
		{
			Char operatorChar = rowReference.IsColumnRange ? '*' : '-';

			String sourcePosition;
			// A non-positive index has no position, so the NONE marker is written; otherwise a row
			// range writes its index as digits and a column range writes it as column letters.
			if (rowReference.Index <= 0)
			{
				sourcePosition = ParserUtils.SOURCE_POSITION_NONE;
			}
			else if (!rowReference.IsColumnRange)
			{
				sourcePosition = rowReference.Index.ToString();
			}
			else
			{
				sourcePosition = FormulaRepairer.ColumnIndexToLetters(rowReference.Index);
			}

			// Single quotes in the sheet name are escaped here, and GetWorksheetName turns them
			// back when parsing.
			return String.Format(ParserUtils.RANGE_FORMULA, rowReference.Worksheet.Name.Replace(ParserUtils.OP_SINGLE_QUOTE, ParserUtils.OP_ESCAPE_SINGLE_QUOTE), sourcePosition, operatorChar, rowReference.Uid);
		}

		public static String FormatCellReference(CellAddress cellAddress)
		{
			// A column of 0 or less is written as the NONE marker; the row is written unchanged.
			String column = cellAddress.Column > 0 ? FormulaRepairer.ColumnIndexToLetters(cellAddress.Column) : ParserUtils.SOURCE_POSITION_NONE;

			return String.Format(ParserUtils.CELL_FORMULA, cellAddress.Worksheet.Name.Replace(ParserUtils.OP_SINGLE_QUOTE, ParserUtils.OP_ESCAPE_SINGLE_QUOTE), column, cellAddress.Row, cellAddress.Uid);
		}

		public static String FormatReference(DevReference reference)
		{
			// Every type other than Cell is cast to RowReference, the type ParseColumnRange and
			// ParseRowRange both return.
			if (reference.DevType != DevDataType.Cell)
			{
				return FormatRowReference((RowReference)reference);
			}

			return FormatCellReference((CellAddress)reference);
		}

		public static DevReference ParseReference(String formula, List<WorksheetModel.SheetRef> devWorksheets)
		{
			try
			{
				// A formula ending in '"' carries a quoted id, so the operator sits just before
				// the opening quote; otherwise the last operator before the final character is
				// taken, so an unquoted id has at least one character.
				int operatorCharPosition = formula[formula.Length - 1] == '"'
					? formula.LastIndexOf('"', formula.Length - 2) - 1
					: formula.LastIndexOfAny(OperatorChars, formula.Length - 2);    // before 'number' fragment

				Boolean inQuotes = formula[operatorCharPosition + 1] == '"';
				int operatorCharPositionWithoutQuotes = operatorCharPosition + (inQuotes ? 1 : 0);

				// Example: for a formula of length L ending in +"ab", the opening quote is at L-4
				// and the operator at L-5, so the id starts at L-3 with length L-(L-5)-2-1 = 2,
				// giving ab; an unquoted ending -12 puts the operator at L-3 and gives 12.
				String mergeId = formula.Substring(operatorCharPositionWithoutQuotes + 1, formula.Length - operatorCharPosition - (2 * (inQuotes ? 1 : 0)) - 1);

				switch (formula[operatorCharPosition])
				{
					case '+':
						return ParseCellReference(formula, devWorksheets, mergeId, operatorCharPosition);
					case '-':
						return ParseRowRange(formula, devWorksheets, mergeId, operatorCharPosition);
					case '*':
						return ParseColumnRange(formula, devWorksheets, mergeId, operatorCharPosition);
					default:
						throw new Exception("Unknown operator. Operator='" + formula[operatorCharPosition]);
				}
			}
			catch (Exception ex)
			{
				// Any failure inside, including an index out of range in the parsers, is rethrown
				// with the formula in the message and the original as inner exception.
				throw new Exception("Unable to parse external dev data. Formula='" + formula, ex);
			}
		}

		public static CellAddress ParseCellReference(String formula, IEnumerable<WorksheetModel.SheetRef> devWorksheets, String uuidString, Int32 operatorPosition)
		{
			int sourcePositionIndex;
			// sourcePositionIndex comes back as the index of '!' in the formula as written.
			String worksheetName = GetWorksheetName(formula, out sourcePositionIndex);
			// The scan stops at the first digit or at a further '!'; letters before the first
			// digit are the column and the digits up to the operator are the row, e.g. !AB12+
			// gives column AB and row 12.
			int addressIndex = sourcePositionIndex + 1;
            while (!Char.IsDigit(formula[addressIndex]) && formula[addressIndex] != '!') addressIndex++;

			int rowIndex = 0;
		    int colIndex = 0;
            // If the scan hit a '!' or went past the operator (a digit found only in the id), row
            // and column stay 0.
            if (formula[addressIndex] != '!' && addressIndex <= operatorPosition)
            {
                colIndex = FormulaRepairer.LettersToColumnIndex(formula.Substring(sourcePositionIndex + 1, addressIndex - sourcePositionIndex - 1));
                rowIndex = Convert.ToInt32(formula.Substring(addressIndex, operatorPosition - addressIndex));
            }

		    // A sheet name with no match in the list yields FirstOrDefault's default value, which
		    // is passed on unchanged.
		    WorksheetModel.SheetRef devWs = devWorksheets.FirstOrDefault(ws => ws.Name == worksheetName);

			return new CellAddress(uuidString, devWs, rowIndex, colIndex);
		}

		public static RowReference ParseRowRange(String formula, IEnumerable<WorksheetModel.SheetRef> devWorksheets, String uuidString, Int32 operatorPosition)
		{
			int sourcePositionIndex;
			String worksheetName = GetWorksheetName(formula, out sourcePositionIndex);

			// The ':' counts only when it lies before the operator; otherwise the row stays 0.
			int destinationPosition = formula.IndexOf(':', sourcePositionIndex);
			int rowIndex = 0;

			if (destinationPosition > 0 && destinationPosition <= operatorPosition)
			{
				while ((!Char.IsDigit(formula[sourcePositionIndex + 1])) || (formula[sourcePositionIndex + 1] == '$')) sourcePositionIndex++;

				// The start has been moved past any '$' and letters after '!', so the digits up to
				// ':' are the row, e.g. !$5:$5 gives 5; the part after ':' is not read.
				rowIndex = Convert.ToInt32(formula.Substring(sourcePositionIndex + 1, destinationPosition - sourcePositionIndex - 1));
			}

			WorksheetModel.SheetRef devWs = devWorksheets.FirstOrDefault(ws => ws.Name == worksheetName);

			return new RowRange(uuidString, devWs, rowIndex);
		}

		public static RowReference ParseColumnRange(String formula, IEnumerable<WorksheetModel.SheetRef> devWorksheets, String uuidString, Int32 operatorPosition)
		{
			int sourcePositionIndex;
			String worksheetName = GetWorksheetName(formula, out sourcePositionIndex);

			// As with row ranges, a ':' after the operator leaves the column at 0.
			int destinationPosition = formula.IndexOf(':', sourcePositionIndex);
			int colIndex = 0;

			if (destinationPosition > 0 && destinationPosition <= operatorPosition)
			{
				while ((Char.IsDigit(formula[destinationPosition - 1])) || (formula[destinationPosition - 1] == '$')) destinationPosition--;

				// The end has been stepped back over digits and '$' before ':', leaving the
				// letters after '!', e.g. !AB1:AB9 gives AB; the part after ':' is not read.
				colIndex = FormulaRepairer.LettersToColumnIndex(formula.Substring(sourcePositionIndex + 1, destinationPosition - sourcePositionIndex - 1));
			}

			WorksheetModel.SheetRef devWs = devWorksheets.FirstOrDefault(ws => ws.Name == worksheetName);

			return new ColumnRange(uuidString, devWs, colIndex);
		}

		private static String GetWorksheetName(String formula, out int destinationPos)
		{
			// Escaped quote sequences are swapped for the replacement marker before the search and
			// turned back into single quotes on return.
			formula = formula.Replace(ParserUtils.OP_ESCAPE_SINGLE_QUOTE, ParserUtils.OP_ESCAPE_SINGLE_QUOTE_REPLACEMENT);

			// The name starts at index 1, or at 2 when index 1 is a single quote, in which case
			// the closing quote before '!' is cut off.
			bool isInQuotes = formula[1] == '\'';
			int srcSheetPos = isInQuotes ? 2 : 1;
			destinationPos = formula.IndexOf('!', srcSheetPos);

			String worksheetName = formula.Substring(srcSheetPos, destinationPos - srcSheetPos - (isInQuotes ? 1 : 0));
			// '!' was found with each escaped quote shortened to one character; the callers index
			// the formula as written.
			destinationPos += worksheetName.Count(c => c == ParserUtils.OP_ESCAPE_SINGLE_QUOTE_REPLACEMENT[0]);

			return worksheetName.Replace(ParserUtils.OP_ESCAPE_SINGLE_QUOTE_REPLACEMENT, ParserUtils.OP_SINGLE_QUOTE);
		}
	}
}
