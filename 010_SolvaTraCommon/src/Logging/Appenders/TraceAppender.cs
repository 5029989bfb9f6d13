/*
 * Writes each rendered log event to System.Diagnostics.Trace with no category, flushing the trace
 * listeners at once when ImmediateFlush is on.
 */
using System.Diagnostics;
using log4net.Core;

namespace SolvaTra.Common.Logging.Appenders
{
    public class TraceAppender : log4net.Appender.TraceAppender
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            Trace.Write(RenderLoggingEvent(loggingEvent));

            if (ImmediateFlush)
                Trace.Flush();
        }
    }
}
