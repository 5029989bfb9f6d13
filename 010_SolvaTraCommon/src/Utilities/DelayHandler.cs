/*
 * Runs an action once, on a timer thread, after a delay, and logs any exception it throws instead
 * of rethrowing it.
 */
using System;
using System.Threading;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Runs an action once after a delay, on a pool thread.
    /// </summary>
    public static class DelayHandler
    {
        public static void InvokeInDelay(ILog log, TimeSpan delay, Action action)
        {
            Timer timer = null;
            // The timer is created stopped so the variable is assigned before the callback can
            // read it; Change then starts a single run with no repeat.
            timer = new Timer(state =>
            {
                timer.Dispose();
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    log.Error("Exception in delayed action", ex);
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(delay, TimeSpan.FromMilliseconds(Timeout.Infinite));
        }
    }
}
