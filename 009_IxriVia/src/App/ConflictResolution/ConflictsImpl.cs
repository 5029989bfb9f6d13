/*
 * Builds the conflict choices that the add-in offers the user when syncing sheets and shapes with
 * SharePoint. Each choice subclasses OptionBase: Options lists the integer keys and their labels,
 * DefaultSelectedOption gives the preselected key, and ApplyOption acts on the key it is given.
 * SelectTarget brings the affected sheet or shape into view. ConflictChoice wraps a batch of other
 * choices and passes one key to all of them. The sheet and shape choices change the workbook
 * directly by renaming, hiding, copying or replacing content.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using ExcelShapeHelpers;
using SelectionOptions;
using StringResources;
using WorksheetTools;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace App.ConflictResolution
{
	/// <summary>
	/// Applies one answer to a whole batch of pending conflicts, so the user is not asked about
	/// each one separately.
	/// </summary>
	internal sealed class ConflictChoice : OptionBase
	{
		/// <summary>
		/// Filled once in the constructor, so the count shown in Name stays fixed for the life of
		/// the choice.
		/// </summary>
		private readonly List<OptionBase> conflictList;

		[MethodImpl(MethodImplOptions.NoInlining)]
        public ConflictChoice(WorkbookHandle addIn, IEnumerable<OptionBase> conflicts) : base(addIn)
		{
			conflictList = new List<OptionBase>();

			// The batch must hold at least one conflict, or the assertion fails before any of them
			// are copied.
			ArgChecker.AssertArgNotNullOrEmpty(conflicts, "conflicts");

			conflictList.AddRange(conflicts);
		}

		public override string Name
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return string.Format("Do the same for {0} more conflict(s)", conflictList.Count); }
		}

		public override KeyValuePair<int, string>[] Options
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new[] {
				             	new KeyValuePair<int, string>(100, "Ignore them"),
				             	new KeyValuePair<int, string>(200, "Don't save them back to Sharepoint")
				             };
			}
		}

		/// <summary>
		/// Returns -1, which matches neither option key (100 or 200), so no option starts
		/// preselected.
		/// </summary>
		public override int DefaultSelectedOption
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return -1; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void ApplyOption(int option)
		{
			foreach (var c in conflictList)
			{
				// The key is passed through unchanged, so each wrapped choice must accept 100 and
				// 200 as keys.
				c.SetOption(option, true);
			}
		}
	}
}

namespace App.SheetVisibility
{
	/// <summary>
	/// Decides whether a sheet that is checked out by another user stays visible in the workbook.
	/// </summary>
	internal sealed class SheetVisibilityChoice : OptionBase
	{
		private readonly SheetRef file;
        private readonly bool isMultiFileOp;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SheetVisibilityChoice(WorkbookHandle addIn, SheetRef file, bool multiFileOp) : base(addIn)
		{
			ArgChecker.AssertArgNotNull(file, "file");

			this.file = file;
		    this.isMultiFileOp = multiFileOp;

			// In a multi-file operation the sheet is hidden straight away and only shown again if
			// the user picks the matching option.
			if (this.isMultiFileOp)
			{
			    HideSheet();
			}
		}

		public override string Name
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return string.Format("{0} is checked out on SharePoint server but not by you", file.GetName()); }
		}

		public override KeyValuePair<int, string>[] Options
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new[] {
				             	new KeyValuePair<int, string>(100, isMultiFileOp ? "Ignore" : "Save back locally, but don't upload until checked out"),
				             	new KeyValuePair<int, string>(200, isMultiFileOp ? "Don't save back to SharePoint" : "Don't save back to SharePoint")
				             };
			}
		}

		public override int DefaultSelectedOption
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return 100; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void SelectTarget()
		{
			// A hidden sheet is left unselected, and the dialog does not switch to it.
			if (file.GetWorksheet().Visible == Excel.XlSheetVisibility.xlSheetVisible)
			{
				file.GetWorksheet().Select();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void ApplyOption(int option)
		{
			// The keys are read in opposite ways depending on the mode. In multi-file mode 200
			// shows the sheet and 100 hides it. In single-file mode 100 shows it and 200 hides it.
			// && binds tighter than ||, so each mode is tested as its own pair.
			if (isMultiFileOp && option == 200 || !isMultiFileOp && option == 100)
			{
				ShowSheet();
				return;
			}

			HideSheet();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowSheet()
		{
			// The sheet is renamed to the file's name before it is made visible again.
			// SetUniqueSheetName presumably adjusts the name if another sheet already uses it.
			WorksheetExtensions.SetUniqueSheetName(file.GetWorksheet(), file.GetName());
			file.GetWorksheet().Visible = Excel.XlSheetVisibility.xlSheetVisible;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HideSheet()
		{
			// A hidden sheet gets a resource prefix on its name, so it no longer uses the file's
			// name while out of view.
			WorksheetExtensions.SetUniqueSheetName(file.GetWorksheet(), ResourceStrings.GetString(59776) + file.GetName());
			file.GetWorksheet().Visible = Excel.XlSheetVisibility.xlSheetHidden;
		}
	}
}

namespace App.SheetCopying
{
	/// <summary>
	/// Resolves a sheet that changed on the server while the user has local checked-out edits. It
	/// places copies of the other workbooks' versions beside the live sheet.
	/// </summary>
	internal sealed class SheetCopyChoice : OptionBase
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly SheetRef file;
		/// <summary>
		/// The copy of this sheet in removeWorkbook. CopyWorksheet uses it for key 4.
		/// </summary>
		private readonly Excel.Worksheet tempSheet;
		/// <summary>
		/// The copy of this sheet in checkedInWorkbook. CopyWorksheet uses it for keys 2, 3 and 4.
		/// </summary>
		private readonly Excel.Worksheet tempSheet2;
		/// <summary>
		/// The CIS and CS fields record the copies made by the last ApplyOption call, so the next
		/// call can delete them.
		/// </summary>
		private Excel.Worksheet cisTempSheet;
		private Excel.Worksheet cSTempSheet;

		[MethodImpl(MethodImplOptions.NoInlining)]
        public SheetCopyChoice(WorkbookHandle addIn, SheetRef file, Excel.Workbook removeWorkbook, Excel.Workbook checkedInWorkbook) : base(addIn)
		{
			ArgChecker.AssertArgNotNull(addIn, "addIn");
			ArgChecker.AssertArgNotNull(file, "file");
			ArgChecker.AssertArgNotNull(removeWorkbook, "removeWorkbook");
			ArgChecker.AssertArgNotNull(checkedInWorkbook, "checkedInWorkbook");

			this.file = file;
			// Both workbooks are indexed by the file's name, so each must contain a sheet with
			// that exact name.
			tempSheet = (Excel.Worksheet) removeWorkbook.Worksheets[file.GetName()];
			tempSheet2 = (Excel.Worksheet) checkedInWorkbook.Worksheets[file.GetName()];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsSheetVisible()
		{
			return file.GetWorksheet().Visible == Excel.XlSheetVisibility.xlSheetVisible;
		}

		public override string Name
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return string.Format("{0} is updated on the SharePoint server, but you have changes that are already checked out", file.GetName()); }
		}

		public override KeyValuePair<int, string>[] Options
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return new[] {
				             	new KeyValuePair<int, string>(1, "Save the copy on your computer, but don't checkin (you'll need to do this manually)"),
				             	new KeyValuePair<int, string>(2, "Remove your local changes and overwrite with server version")
				             };
			}
		}

		public override int DefaultSelectedOption
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return 1; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SheetRef GetSheet()
		{
			return file;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void SelectTarget()
		{
			// The sheet and its A1 cell are selected only when this sheet is not already the
			// active one.
			if (ExcelSession.GetWorkbook().ActiveSheet != (object)file.GetWorksheet())
			{
				file.GetWorksheet().Select();
				((Excel.Range)file.GetWorksheet().Cells[1, 1]).Select();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void ApplyOption(int option)
		{
			// Any copies from an earlier call are deleted first, so applying a different option
			// replaces them instead of stacking more. A failed delete is logged and the field is
			// cleared anyway.
			if (cisTempSheet != null)
			{
				try
				{
					cisTempSheet.Delete();
				}
				catch (Exception ex)
				{
					log.Warn("Failed to delete CIS worksheet", ex);
				}

				cisTempSheet = null;
			}

			if (cSTempSheet != null)
			{
				try
				{
					cSTempSheet.Delete();
				}
				catch (Exception ex)
				{
					log.Warn("Failed to delete CS worksheet", ex);
				}

				cSTempSheet = null;
			}

			// Key 1 goes to the default case, so it only removes earlier copies and adds none. Key
			// 2 adds the checked-in copy, and key 4 adds both copies.
			switch (option)
			{
				case 2:
					CopyWorksheet(tempSheet2, "_Checked In by Someone Else CIS", out cisTempSheet);
					break;
				case 3:
					CopyWorksheet(tempSheet2, "_Local Changes on Files Checked In", out cSTempSheet);
					break;
				case 4:
					CopyWorksheet(tempSheet, "_Local Changes on Files Checked In", out cSTempSheet);
					CopyWorksheet(tempSheet2, "_Checked In by Someone Else CIS", out cisTempSheet);
					break;
				default:
					break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CopyWorksheet(Excel.Worksheet worksheet, string postfix, out Excel.Worksheet dest)
		{
			// Copy places the new sheet directly before the live sheet. Previous must be read at
			// once to get that copy, before anything else is inserted.
			worksheet.Copy(file.GetWorksheet());
			dest = (Excel.Worksheet) file.GetWorksheet().Previous;
			WorksheetExtensions.SetUniqueSheetName(dest, file.GetName() + postfix);
			WorksheetExtensions.SetSheetLabel(dest, Guid.NewGuid().ToString(ResourceStrings.GetString(60578)));
			// With Before left missing, the copy is moved to sit just after the live sheet.
			dest.Move(Type.Missing, file.GetWorksheet());
			WorksheetExtensions.SetSheetIndex(dest, 0xFF0000);
			WorksheetExtensions.RewriteFormulaCells(dest);
			// References to the original sheet name in the copied charts are changed to the copy's
			// new name.
			WorksheetExtensions.ReplaceTextInChartFormulas(dest, file.GetName(), dest.Name);
			WorksheetExtensions.ProcessPivotTables(dest);
		}
	}
}

namespace App.ShapeSheets
{
    /// <summary>
    /// Handles an embedded shape the add-in cannot process. The user can either view a copy of the
    /// shape or drop it for a replacement.
    /// </summary>
    internal sealed class ShapeCopyChoice : OptionBase
    {
        private readonly ShapeItem file;
        private readonly ShapeItem replacement;
        private readonly ShapeItem errorMsgShape;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShapeCopyChoice(WorkbookHandle addIn, ShapeItem file, ShapeItem replacement)
            : base(addIn)
        {
            ArgChecker.AssertArgNotNull(file, "file");
            ArgChecker.AssertArgNotNull(replacement, ResourceStrings.GetString(59818));

            this.file = file;
            this.replacement = replacement;
            // A copy of the shape is made on the hidden temporary sheet when the choice is built.
            // This keeps it available for key 100 even after the original is replaced.
            var tempSheet = ExcelSession.GetTempSheet();
            Excel.Shape shapeCopy = ShapeChartExtensions.CopyShapeToSheet(file.GetShape(), tempSheet.GetWorksheet());
            errorMsgShape = new ShapeItem(file.GetKey(), tempSheet, shapeCopy);
        }

        public override int DefaultSelectedOption
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return 100; }
        }

        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The message depends on the shape's type. Chart and picture shapes get their own
                // wording, and every other type gets the generic message.
                switch (file.GetShapeType())
                {
                    case Office.MsoShapeType.msoChart:
                        return "This document contains embedded media which is not supported by SolvaTra.";
                    case Office.MsoShapeType.msoPicture:
                        return "This document contains embedded diagrams which is not supported by SolvaTra.";
                    default:
                        return  "This document contains unsupported embedded WordArt/ObjectLinks/Images.";
                }
            }
        }

        public override KeyValuePair<int, string>[] Options
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new[]{
                            new KeyValuePair<int,string>(100, "View problematic object"),
                            new KeyValuePair<int,string>(200,"Ignore this object"),
                };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void SelectTarget()
        {
            file.GetShape().Select();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ApplyOption(int option)
        {
            int actionToPerform = option;
            switch (actionToPerform)
            {
                // Key 100 puts the saved copy at the original shape's anchor. Key 200 puts in the
                // replacement with a null anchor. Any other key leaves the shape as it is.
                case 100:
                    file.ReplaceWith(errorMsgShape, file.GetAnchor(), false);
                    break;
                case 200:
                    file.ReplaceWith(replacement, null, true);
                    break;
                default:
                    break;
            }
        }
    }
}
