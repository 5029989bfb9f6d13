/*
 * Abstract base for a synchronization task that holds source, destination and settings workbook
 * handles. Each handle is checked for null in the constructor. It also keeps an entry list and a
 * set of visited sheets, which derived classes work with through Execute. Both getters return the
 * task's own live collections.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SolvaTra.Common.Utilities;
using SolvaTra.Common;

namespace Synchronization
{
    abstract class SyncTaskBase
    {
        /// <summary>
        /// Both collections are created empty and never reassigned, and this base class adds
        /// nothing to them, so any content comes from derived classes.
        /// </summary>
        protected readonly List<SelectionOptions.OptionBase> Entries = new List<SelectionOptions.OptionBase>();
        /// <summary>
        /// Being a HashSet, adding an already recorded SheetRef leaves the set unchanged.
        /// </summary>
        protected readonly HashSet<WorksheetModel.SheetRef> VisitedNodes = new HashSet<WorksheetModel.SheetRef>();
        protected readonly WorkbookSessions.WorkbookHandle Settings;
        protected readonly WorkbookSessions.WorkbookHandle Source;
        protected readonly WorkbookSessions.WorkbookHandle Destination;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected SyncTaskBase(WorkbookSessions.WorkbookHandle source, WorkbookSessions.WorkbookHandle destination, WorkbookSessions.WorkbookHandle settings)
        {
            // The handles are checked in the order source, destination, settings, before any field
            // is assigned.
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull(source, StringResources.ResourceStrings.ucqPVPIPs(56480));
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull(destination, StringResources.ResourceStrings.ucqPVPIPs(56510));
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull(settings, StringResources.ResourceStrings.ucqPVPIPs(56546));
            Source = source;
            Destination = destination;
            Settings = settings;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<SelectionOptions.OptionBase> GetEntries()
        {
            // Returns the same list instance rather than a copy, so changes a caller makes alter
            // this task's state.
            return Entries;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HashSet<WorksheetModel.SheetRef> GetVisitedNodes()
        {
            return VisitedNodes;
        }
        public abstract void Execute();
    }
}
