using System.ComponentModel;
using SolvaTra.Common.Core;

namespace SolvaTra.Common.Events
{
    /// <summary>
    /// Event args to use with an event that has a Cancel property.
    /// This controls the processing flow for invoking this event
    /// </summary>
    public class DocumentStateCancelEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Fixed at construction, so every handler on the event sees the same document state.
        /// </summary>
        public DocumentState State { get; private set; }

        public DocumentStateCancelEventArgs(DocumentState state)
        {
            // The state is checked before it is stored. Handlers only set Cancel to stop further
            // processing.
            Utilities.ArgChecker.AssertArgNotNull(state, "State");
            State = state;
        }
    }
}
