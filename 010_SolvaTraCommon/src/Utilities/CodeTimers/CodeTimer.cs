using System;
using System.Diagnostics;
using System.Reflection;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities.CodeTimers
{
    /// <summary>
    /// Each Measure call uses a fresh instance, so the loop overhead is calibrated anew every time.
    /// </summary>
    public sealed class CodeTimer
    {
        #region Members
        private float    _overhead;
        private bool     _overheadValid;
        private bool     _computingOverhead;
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region CTor

        private CodeTimer()
        {
        }
        #endregion

        #region Public Properties

        public static float ResolutionUsec
        {
            // Microseconds per Stopwatch tick; a frequency of 10,000,000 gives 0.1.
            get { return 1000000f / Stopwatch.Frequency; }
        }
        #endregion

        public static float Measure(string name, int iterationCount, Action action)
        {
            return new CodeTimer().MeasureInternal(name, iterationCount, action);
        }

        #region Private Methods

        /// <summary>
        /// Returns total milliseconds for all iterations minus loop overhead, not time per call.
        /// Example: 12.0 ms measured with 2.0 ms overhead gives 10.0.
        /// </summary>
        private float MeasureInternal(string name, int iterationCount, Action action)
        {
            Stopwatch sw = new Stopwatch();

            // make sure the action is warmed up before measuring
            action();
                       // compute how long does it take to iterate iterationCount times
            float overhead = GetOverhead(iterationCount);

            //
            // Now do the actual measurement
            //
            sw.Reset();
            sw.Start();

            for (int i = 0; i < iterationCount; i++)
            {
                action();
            }

            sw.Stop();

            // Remove the loop overhead and return the measured values back to the client
            var final = (float)(sw.Elapsed.TotalMilliseconds - overhead);
            PrintResult(name, iterationCount, final);
            return final;
        }

        #region helper methods - GetOverhead / PrintResult
        private float GetOverhead(int iterationCount)
        {
            if (!_overheadValid)
            {
                // Calibration calls MeasureInternal, which calls back here; this flag makes those
                // inner runs subtract nothing, so they time the bare loop.
                if (_computingOverhead)
                {
                    // Do not re-enter, just return 0 overhead 
                    return 0;
                }

                _computingOverhead = true;
                _overhead = 0.0f;

                for (int i = 0; i < 5; i++)
                {
                    // Measure the time it takes to call an empty action. This tells 
                    // the overhead of the loop calling an empty action.
                    _overhead += MeasureInternal(null, iterationCount, () => { });
                }

                // Average of five empty-action runs; 2.0, 2.2, 1.8, 2.1 and 1.9 ms give 2.0 ms.
                _overhead = _overhead / 5;
                _computingOverhead = false;
                _overheadValid = true;
            }

            return _overhead;
        }

        private static void PrintResult(string name, int iterationCount, float sample)
        {
            var output = $"{name}: [Count: {iterationCount}] [Time: {sample:f3}]";
            _log.Warn(output);
            Trace.WriteLine(output); 
            Console.WriteLine(output);
        }
        #endregion
        #endregion
    }


}
