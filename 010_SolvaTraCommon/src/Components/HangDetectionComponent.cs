/*
 * Detects stalls of the UI thread with a watchdog. A Windows Forms timer ticks every 500 ms on the
 * UI thread; each tick clears the hang counter, restarts a stopwatch and re-arms a one-shot
 * thread-pool timer for 1100 ms. While ticks keep arriving, that timer never fires. When the UI
 * thread stops pumping messages, it fires and logs warnings that escalate with elapsed time, and
 * the next tick logs how long the hang lasted. The Forms timer only ticks on a thread with a
 * message loop.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using SolvaTra.Common.Logging;
using System.Windows.Forms;
using System.Threading;

namespace SolvaTra.Common.Components
{
    public sealed class HangDetectionComponent : ComponentBase
    {
        private readonly System.Windows.Forms.Timer _uiTimer;
        private readonly System.Threading.Timer _detectionTimer;
        private readonly Stopwatch _stopwatch;
        private int _hangDetectionCount;

        private const int TimerInterval = 500;

        /// <summary>
        /// This is the normal 500 ms interval plus 600 ms of slack. From the last tick, reports
        /// come at about 1100 ms, 3100 ms and 6100 ms, then every 3 s.
        /// </summary>
        private const int FirstHangThreshold = TimerInterval + 500 + 100;
        private const int SecondHangThreshold = 2000;
        private const int ThirdHangThreshold = 3000;

        private const int HangDetectedFirstMinuteInterval = 3 * 1000;
        /// <summary>
        /// Once a minute has passed since the last tick, reports slow to one per minute.
        /// </summary>
        private const int HangDetectedAfterMinuteInterval = 60 * 1000;

        static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public HangDetectionComponent()
        {
            _stopwatch = new Stopwatch();

            _detectionTimer = new System.Threading.Timer(OnDetectionTimerTick);

            _uiTimer = new System.Windows.Forms.Timer()
                           {Interval = TimerInterval};
            _uiTimer.Tick += OnUITimerTick;
            _uiTimer.Start();
        }

        public override void Dispose()
        {
            _uiTimer.Tick -= OnUITimerTick;
            _uiTimer.Dispose();
            _detectionTimer.Dispose();
        }

        public override string Name
        {
            get { return "HangDetectionComponent"; }
        }

        void OnUITimerTick(object sender, EventArgs e)
        {
            // A nonzero counter means the watchdog fired since the previous tick, so a hang has
            // just ended. Exchange reads and clears the counter atomically with respect to the
            // watchdog thread.
            if (Interlocked.Exchange(ref _hangDetectionCount, 0) != 0)
            {
                _log.InfoFormat("Hang finished after {0}ms", _stopwatch.ElapsedMilliseconds);
            }

            _stopwatch.Reset();
            _stopwatch.Start();

            // Each tick pushes the one-shot deadline forward.
            _detectionTimer.Change(FirstHangThreshold, Timeout.Infinite);
        }

        void OnDetectionTimerTick(object state)
        {
			try
			{
				// A breakpoint halts the UI thread. Returning here also leaves the timer unarmed
				// until the next UI tick.
				if (Debugger.IsAttached)
				{
					return;
				}

				var hangCount = Interlocked.Increment(ref _hangDetectionCount);

				if (hangCount == 1)
				{
					_log.InfoFormat("First hang detection threshold reached after {0}ms",
						_stopwatch.ElapsedMilliseconds);

					_detectionTimer.Change(SecondHangThreshold, Timeout.Infinite);
				}
				else if (hangCount == 2)
				{
					_log.WarnFormat("Second hang detection threshold reached after {0}ms", _stopwatch.ElapsedMilliseconds);

					_detectionTimer.Change(ThirdHangThreshold, Timeout.Infinite);
				}
				else if (hangCount == 3)
				{
					_log.WarnFormat("Third hang detection threshold reached after {0}ms", _stopwatch.ElapsedMilliseconds);

					// From here the timer repeats on its own instead of being re-armed each time.
					_detectionTimer.Change(HangDetectedFirstMinuteInterval, HangDetectedFirstMinuteInterval);
				}
				else
				{
					_log.WarnFormat("Still hanged after {0}ms", _stopwatch.ElapsedMilliseconds);
					// The stopwatch counts from the last UI tick, so the switch to a 60 s period
					// happens on the first 3 s report after one minute.
					if (_stopwatch.Elapsed.TotalMinutes >= 1)
					{
						_detectionTimer.Change(HangDetectedAfterMinuteInterval, HangDetectedAfterMinuteInterval);
					}
				}
			}
			catch (Exception ex)
			{
				_log.Error("Exception in detection timer tick", ex);
			}
        }
    }
}
