/*
 * Copies formulas, formats and comments from one worksheet range to another and finds a range's
 * formula cells. Formats and comments go through the clipboard, while formulas are assigned
 * directly from source.Formula.
 */
using System;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Utilities;
using StringResources;
using Excel = Microsoft.Office.Interop.Excel;

namespace RangeCopying {
	internal static class RangeCopyExtensions {
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CopyFormulasAndFormats(this Excel.Range source, Excel.Range target) {
			ArgChecker.AssertArgNotNull(source, ResourceStrings.ucqPVPIPs(71144));
			ArgChecker.AssertArgNotNull(target, ResourceStrings.ucqPVPIPs(71160));
			// A single target cell is expanded to the source's shape from that cell. For example,
			// a 3-row, 2-column source turns target C5 into C5:D7.
			if (source.Count > 1 && target.Count == 1) {
				target = target.Resize[source.Rows.Count, source.Columns.Count];
			}
			source.Copy(Type.Missing);
			// Formats and comments come from the clipboard copy, in that order; formulas are
			// assigned directly afterwards.
			target.PasteSpecial(Excel.XlPasteType.xlPasteFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
			target.PasteSpecial(Excel.XlPasteType.xlPasteComments, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
			target.Formula = source.Formula;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CopyFormulaAndComment(this Excel.Range source, Excel.Range target) {
			ArgChecker.AssertArgNotNull(source, ResourceStrings.ucqPVPIPs(71176));
			ArgChecker.AssertArgNotNull(target, ResourceStrings.ucqPVPIPs(71192));
			target.Formula = source.Formula;
			// Makes the target's comment match the source: the text is replaced, a comment is
			// added, or the target's comment is cleared when the source has none.
			if (source.Comment != null) {
				if (target.Comment != null) {
					target.Comment.Text(source.Comment.Text(Type.Missing, Type.Missing, Type.Missing), Type.Missing, Type.Missing);
				} else {
					target.AddComment(source.Comment.Text(Type.Missing, Type.Missing, Type.Missing));
				}
			} else if (target.Comment != null) {
				target.ClearComments();
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void PasteFormats(this Excel.Range source, Excel.Range target) {
			// Has no argument checks and overwrites the clipboard.
			source.Copy(Type.Missing);
			target.PasteSpecial(Excel.XlPasteType.xlPasteFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Excel.Range GetFormulaCells(this Excel.Range range) {
			if (range != null && range.Count > 0) {
				// SpecialCells throws when no cell matches. A null result therefore means no
				// formula cells, a null or empty range, or a failed call.
				try {
					return range.SpecialCells(Excel.XlCellType.xlCellTypeFormulas, Type.Missing);
				} catch {
				}
			}
			return null;
		}
	}
}
