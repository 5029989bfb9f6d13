/*
 * Wraps one NLog logger named SolvaTra behind the product's ILogger, so every caller of
 * LoggerManager.Logger shares it. Each level method goes through Write, which skips disabled
 * levels, formats the message with string.Format and passes any Exception argument to NLog.
 * LoggerExtensions maps the DebugException, WarnException and ErrorException calls onto the same
 * path.
 */
using System;
using System.Linq;
using NLog;

namespace SolvaTra.Common.Log
{
    /// <summary>
    /// Gives the product's shared format-style logger, written through NLog.
    /// </summary>
    public static class LoggerManager
    {
        private static readonly ILogger _logger = new NLogLogger(NLog.LogManager.GetLogger("SolvaTra"));

        public static ILogger Logger
        {
            get { return _logger; }
        }

        /// <summary>
        /// ILogger over an NLog logger. The message is formatted with the arguments; an exception
        /// among the arguments is also handed to NLog as the event's exception.
        /// </summary>
        private sealed class NLogLogger : ILogger
        {
            private readonly Logger _nlog;

            public NLogLogger(Logger nlog)
            {
                _nlog = nlog;
            }

            public bool IsDebugEnabled
            {
                get { return _nlog.IsDebugEnabled; }
            }

            public void Debug(string msg, params object[] pars)
            {
                Write(LogLevel.Debug, msg, pars);
            }

            public void Info(string msg, params object[] pars)
            {
                Write(LogLevel.Info, msg, pars);
            }

            public void Warn(string msg, params object[] pars)
            {
                Write(LogLevel.Warn, msg, pars);
            }

            public void Error(string msg, params object[] pars)
            {
                Write(LogLevel.Error, msg, pars);
            }

            private void Write(LogLevel level, string msg, object[] pars)
            {
                // Checking the level first avoids the formatting cost for messages that would be
                // dropped.
                if (!_nlog.IsEnabled(level))
                    return;

                string text = msg;
                if (pars != null && pars.Length > 0)
                {
                    try
                    {
                        text = string.Format(msg ?? string.Empty, pars);
                    }
                    catch (FormatException)
                    {
                        // When the placeholders don't match the arguments, such as "{1}" with only
                        // one argument, the text becomes the raw message and the arguments joined
                        // by spaces instead of throwing.
                        text = msg + " " + string.Join(" ", pars);
                    }
                }

                // With several exceptions among the arguments, the last one becomes the event's
                // exception; it also stays in the text if the message has a placeholder for it.
                Exception exception = pars == null ? null : pars.OfType<Exception>().LastOrDefault();
                _nlog.Log(LogEventInfo.Create(level, _nlog.Name, exception, null, text));
            }
        }
    }

    /// <summary>
    /// The NLog 4 style calls that log a message together with an exception.
    /// </summary>
    public static class LoggerExtensions
    {
        public static void DebugException(this ILogger logger, string message, Exception exception)
        {
            // The exception goes in as a format argument: for "Failed" with no placeholder,
            // string.Format ignores it, so it shows only as the event's exception.
            logger.Debug(message, exception);
        }

        public static void WarnException(this ILogger logger, string message, Exception exception)
        {
            logger.Warn(message, exception);
        }

        public static void ErrorException(this ILogger logger, string message, Exception exception)
        {
            logger.Error(message, exception);
        }
    }
}
