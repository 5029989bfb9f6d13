/*
 * Lets a merge show one of three workbooks at a time: the open document, or a hidden copy made
 * from either of two given file paths. The constructor only stores the document handle, the two
 * paths and a close callback; SwitchView opens each copy the first time its mode is chosen,
 * through PathSlide, then shows just the workbook for that mode and raises ViewChanged. The
 * session also holds the conflict list that SetConflicts replaces and ToString reports. Dispose
 * closes whichever copies were opened and leaves the document open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;
using SelectionOptions;
using StringResources;
using WorkbookSessions;
using WorkbookTools;

namespace MergeCore
{
	#region MergeSession

	internal sealed class MergeSession : IDisposable
	{
		/// <summary>
		/// Mode values accepted by SwitchView; ShowOriginal shows the session's own document.
		/// </summary>
		public const int ShowOriginal = 3;
		public const int ShowLocal = 1;
		public const int ShowRemote = 2;

		private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region fields

		private readonly Action __closeRequested;

		private readonly WorkbookHandle __document;
		private readonly string __workingCopyPath;
		private readonly string __localRevPath;

		private Excel.Workbook __localBook;
		private Excel.Workbook __remoteBook;

		/// <summary>
		/// List of conflicts
		/// </summary>
		private List<OptionBase> __conflicts = new List<OptionBase>();

		#endregion

		/// <summary>
		/// Initializes a new merge session for the specified workbook
		/// </summary>       
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public MergeSession(
			WorkbookHandle document,
			string workingCopyPath,
			string localRevPath,
			Action closeRequested)
		{
			// Both paths must be non-empty and the document and callback non-null, so later calls
			// can use the fields without checks.
			ArgChecker.AssertArgNotNull(document, ResourceStrings.GetString(72874));
			ArgChecker.AssertArgNotNullOrEmpty(workingCopyPath, ResourceStrings.GetString(72904));
			ArgChecker.AssertArgNotNullOrEmpty(localRevPath, ResourceStrings.GetString(72936));
			ArgChecker.AssertArgNotNull(closeRequested, ResourceStrings.GetString(72974));

			__document = document;
			__closeRequested = closeRequested;
			__workingCopyPath = workingCopyPath;
			__localRevPath = localRevPath;
		}

		/// <summary>
		/// Copies localPath next to the document under a new name, opens it hidden and registers it
		/// with ExcelMergePane; the opened workbook comes back through resultBook.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void PathSlide(string localPath, string extention, ref Excel.Workbook resultBook)
		{
			using (var pushDisableEvents = new SolvaTra.AddinCommon.OfficeDocumentHelper.ExcelUIHelper(false))
			{
				string pathToCopyFolder = Path.GetDirectoryName(__document.Workbook.FullName);
				// The name is the document's base name, then the suffix, then localPath's
				// extension: document "Budget.xlsx", suffix S and source "rev.xlsm" give
				// "BudgetS.xlsm".
				string tmpFilename = Path.GetFileNameWithoutExtension(__document.Workbook.Name) + extention + Path.GetExtension(localPath);
				string workingCopyPath = Path.Combine(pathToCopyFolder, tmpFilename);
				// File.Copy without overwrite throws if that name already exists, and then no
				// workbook is opened or assigned.
				File.Copy(localPath, workingCopyPath);
				// open document
				resultBook = (Excel.Workbook)SolvaTra.AddinCommon.OfficeDocumentHelper.OpenDocument(workingCopyPath, true);
				// hide document
				WorkbookExtensions.SetWindowVisible(resultBook, false);
				IxriVia.TaskPanes.Excel.ExcelMergePane.RegisterConflicts(resultBook, this);
			}
		}
		/// <summary>
		/// Gets the list of conflicts
		/// </summary>
		public List<OptionBase> Conflicts => __conflicts;

		public Action CloseCallback => __closeRequested;


		/// <summary>
		/// Only SwitchView changes this, so it always holds the last mode passed there.
		/// </summary>
		public int ViewMode { get; private set; } = ShowOriginal; //default value is current

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SwitchView(int mode)
		{
			// Asking for the current mode does nothing: no windows change and ViewChanged is not
			// raised.
			if (ViewMode != mode)
			{
				using (new SolvaTra.AddinCommon.OfficeDocumentHelper.ExcelUIHelper(false))
				{
					ViewMode = mode;
					// Every window is hidden first, so at most one workbook is visible when the
					// switch ends.
					WorkbookExtensions.SetWindowVisible(__document.Workbook, false);
					if (__localBook != null)
					{
						WorkbookExtensions.SetWindowVisible(__localBook, false);
					}
					if (__remoteBook != null)
					{
						WorkbookExtensions.SetWindowVisible(__remoteBook, false);
					}

					// A mode that matches no case leaves all three windows hidden, yet ViewMode
					// still takes that value and ViewChanged still fires.
					switch (mode)
					{
						case ShowLocal:
							//initalize the Excel book
							if (__localBook == null)
							{
								// The copy is made and opened only on the first switch to this
								// mode; later switches reuse the open workbook.
								PathSlide(__workingCopyPath, ResourceStrings.GetString(73008), ref __localBook);
							}
							WorkbookExtensions.SetWindowVisible(__localBook, true);
							break;
						case ShowRemote:
							if (__remoteBook == null)
							{
								// Remote view copies from the revision path, where local view
								// copies from the working copy path.
								PathSlide(__localRevPath, ResourceStrings.GetString(73022), ref __remoteBook);
							}
							WorkbookExtensions.SetWindowVisible(__remoteBook, true);
							break;
						case ShowOriginal:
							WorkbookExtensions.SetWindowVisible(__document.Workbook, true);
							break;
					}
					if (ViewChanged != null)
					{
						ViewChanged();
					}
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetConflicts(List<OptionBase> conflicts)
		{
			ArgChecker.AssertArgNotNull(conflicts, ResourceStrings.GetString(73042));
			__conflicts = conflicts;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(73064), __conflicts.Count);
		}
		/// <summary>
		/// Closes the opened comparison workbooks
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// IgnoreClose stays true while the copies close and is reset after both close
			// attempts, since each failure is caught.
			SolvaTra.AddinCommon.OfficeDocumentHelper.IgnoreClose = true;
			try
			{
				if (__localBook != null)
				{
					__localBook.Close();
				}
			}
			catch (Exception e)
			{
				// A failed close is only logged, so the remote copy is still tried.
				_logger.Warn(ResourceStrings.GetString(73096), e);
			}
			try
			{
				if (__remoteBook != null)
				{
					__remoteBook.Close();
				}
			}
			catch (Exception e)
			{
				_logger.Warn(ResourceStrings.GetString(73170), e);
			}
			SolvaTra.AddinCommon.OfficeDocumentHelper.IgnoreClose = false;
		}

		public event Action ViewChanged;
	}

	#endregion
}
