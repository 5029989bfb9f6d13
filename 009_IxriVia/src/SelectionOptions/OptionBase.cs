/*
 * Shared base for the choices offered on changed cells. Each subclass lists value/label pairs and
 * implements ApplyOption, while this class records the applied value and runs changes.
 * SelectedOption starts at -1, meaning nothing has been applied, and until then CurrentOption
 * reports the subclass default. SetOption either applies directly or runs apply, clipboard
 * clearing and target selection inside a wait form, with logging and an error box on failure.
 */
using System;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Logging;
using Excel = Microsoft.Office.Interop.Excel;
using SolvaTra.Common.Utilities;
using System.Collections.Generic;
using static SolvaTra.AddinCommon.OfficeDocumentHelper;

namespace SelectionOptions
{
    abstract class OptionBase
    {
        /// <summary>
        /// Subclasses compare option values against SecondOptionValue with &lt; and &gt;=, so
        /// values from 100 up to 199 form the first group and values from 200 up form the second.
        /// </summary>
        protected const int SecondOptionValue = 200;
        protected const int FirstOptionValue = 100;

        protected readonly WorkbookSessions.WorkbookHandle Context;
        protected int SelectedOption;

        public abstract string Name { get; }
        public abstract KeyValuePair<int, string>[] Options { get; }
        public abstract int DefaultSelectedOption { get; }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected OptionBase(WorkbookSessions.WorkbookHandle session)
        {
            ArgChecker.AssertArgNotNull(session, StringResources.ResourceStrings.Get(58460));

            Context = session;
            SelectedOption = -1;
        }

        public int CurrentOption
        {
            get
            {
                if (SelectedOption == -1)
                    return DefaultSelectedOption;
                return SelectedOption;
            }
        }

        public void SelectTargetSafely()
        {
            try
            {
                // Any exception raised while selecting is swallowed, so a failed selection does
                // not reach the caller.
                using (var i = new ExcelUIHelper(false))
                {
                    SelectTarget();
                }
            }
            catch { }
        }

        public void SetOption(int option, bool immediate = false)
        {
            // Repeating the applied option does nothing. Since -1 matches no option value, the
            // first real choice is applied.
            if (option == SelectedOption)
                return;

            // Immediate mode skips the wait form, logging, clipboard clearing and selection, and
            // lets exceptions propagate to the caller.
            if (immediate)
            {
                ApplyOption(option);
                SelectedOption = option;//SelectedOption can be changed inside ApplyOption
                return;
            }
            var message = StringResources.ResourceStrings.Get(58490);

            Action action = delegate()
            {
                using (var ndc = NDC.Push(StringResources.ResourceStrings.Get(148480)))
                using (var operation = new ODC(StringResources.ResourceStrings.Get(148524), GetType().Name))
                {
                    operation.AddOperationData(option);
                    try
                    {
                        Log.InfoFormat(StringResources.ResourceStrings.Get(148568), GetType().Name, option);
                        using (new ExcelUIHelper(false))
                        {
                            WorkbookTools.WorkbookExtensions.ActivateNeighbourSheet(((Excel._Workbook)Context.GetWorkbook()).Application);

                            ApplyOption(option);
                            // SelectedOption is assigned only after ApplyOption returns, so
                            // ApplyOption sees the previous value, and an exception leaves
                            // SelectedOption unchanged.
                            SelectedOption = option;//SelectedOption can be changed inside ApplyOption

                            // The clipboard is cleared after applying, since subclasses move cells
                            // with Range.Cut.
                            Reflection.FormulaRepairer.ClearClipboard();

                            SelectTarget();

                            // Successful is set only after every step above has completed.
                            operation.Successful = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and shown in a message box rather than rethrown, so
                        // RunWithWaitForm receives no exception from the action.
                        Log.ErrorFormat(StringResources.ResourceStrings.Get(148646), ex, ex.Message);
                        MessageBoxHandler.ShowError(System.Windows.Forms.MessageBoxButtons.OK,
                            string.Format(StringResources.ResourceStrings.Get(148728), Environment.NewLine, ex.Message));
                    }
                }
            };
            WaitFormHandler.RunWithWaitForm(message, action);
        }

        protected virtual void SelectTarget() { }

        protected abstract void ApplyOption(int option);
    }
}
