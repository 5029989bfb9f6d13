using System;
using System.Reflection;

namespace SolvaTra.Common.Logging
{
    /// <summary>
    /// The product's logger: log4net's ILog plus format-style calls that carry an exception
    /// beside the format arguments.
    /// </summary>
    public interface ILog : log4net.ILog
    {
        void ErrorFormatEx(string format, Exception exception, params object[] args);

        void WarnFormatEx(string format, Exception exception, params object[] args);
    }

    /// <summary>
    /// Hands out loggers backed by log4net's repository.
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new LogImpl(log4net.LogManager.GetLogger(type).Logger);
        }

        private sealed class LogImpl : log4net.Core.LogImpl, ILog
        {
            public LogImpl(log4net.Core.ILogger logger) : base(logger)
            {
            }

            public void ErrorFormatEx(string format, Exception exception, params object[] args)
            {
                if (IsErrorEnabled)
                    Error(string.Format(format, args), exception);
            }

            public void WarnFormatEx(string format, Exception exception, params object[] args)
            {
                if (IsWarnEnabled)
                    Warn(string.Format(format, args), exception);
            }
        }
    }
}
