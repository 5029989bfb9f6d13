using System;
using System.Threading;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Runs an operation again when it fails, up to a number of attempts; the last failure is
    /// thrown.
    /// </summary>
    public static class RetryHandler
    {
        /// <summary>
        /// Tries the action up to maxAttempts times; onError sees each failure that is followed by
        /// another attempt (for example to wait or log).
        /// </summary>
        public static void RetryAction(Action action, int maxAttempts, Action<Exception> onError = null)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex)
                {
                    if (attempt >= maxAttempts)
                    {
                        throw;
                    }

                    if (onError != null)
                    {
                        onError(ex);
                    }
                }
            }
        }

        public static void RetryAction(Action action, Action<Exception> onError, int maxAttempts)
        {
            RetryAction(action, maxAttempts, onError);
        }

        /// <summary>
        /// Calls func up to maxAttempts times, waiting backOff between attempts. An attempt is
        /// repeated when shouldRetryResult(result) is true, or when it throws and
        /// shouldRetryError(exception) is true (a false answer rethrows at once). After the last
        /// attempt its result is returned, or its exception thrown.
        /// </summary>
        public static T RetryFunc<T>(Func<T> func, int maxAttempts, Func<T, bool> shouldRetryResult, TimeSpan backOff, Func<Exception, bool> shouldRetryError)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    T result = func();
                    if (attempt >= maxAttempts || shouldRetryResult == null || !shouldRetryResult(result))
                    {
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    if (attempt >= maxAttempts || (shouldRetryError != null && !shouldRetryError(ex)))
                    {
                        throw;
                    }
                }

                Thread.Sleep(backOff);
            }
        }
    }
}
