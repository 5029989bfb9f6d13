using System;
using System.Threading;
using System.Windows.Forms;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Runs work on a pool thread.
    /// </summary>
    public static class AsyncRunner
    {
        /// <summary>
        /// Runs the action on a pool thread and waits for it; a UI thread keeps handling its
        /// messages meanwhile. Returns the exception the action threw, or null.
        /// </summary>
        public static Exception RunAsync(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });

                bool isUiThread = Application.MessageLoop;
                while (!done.WaitOne(isUiThread ? 50 : Timeout.Infinite))
                {
                    Application.DoEvents();
                }
            }

            return error;
        }

        /// <summary>
        /// Starts the action on a pool thread; completed then runs there with the exception the
        /// action threw, or with null on success.
        /// </summary>
        public static void RunAsync(Action action, Action<Exception> completed)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                Exception error = null;
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                if (completed != null)
                {
                    completed(error);
                }
            });
        }
    }
}
