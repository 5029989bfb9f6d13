using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Runs actions on the add-in's UI (main) thread through the SolvaTra context.
    /// </summary>
    public static class UIThreadHelper
    {
        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void RunInUIThread(Action action)
        {
            SolvaTraContext.Context.InvokeForm(action);
        }

        /// <summary>
        /// Queues the action on the UI thread's message loop; with waitForCompletion the call
        /// blocks until it has run.
        /// </summary>
        public static void RunInUIThreadRunner(Action action, bool waitForCompletion)
        {
            if (waitForCompletion)
            {
                SolvaTraContext.Context.InvokeForm(action);
            }
            else
            {
                SolvaTraContext.Context.InvokeFormAsync(action);
            }
        }
    }
}
