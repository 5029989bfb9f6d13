using System;
using System.Diagnostics;
using System.Timers;
using SolvaTra.Common.Utilities;

namespace IxriVia.Core
{
    /// <summary>
    /// Provides a poller to detect focus change for the current process
    /// </summary>
	public class WindowStatePoller : IDisposable
	{
		private readonly Timer mTimer;
		private readonly ProcessHelper activeWindowChecker;

		/// <summary>
		/// Event raised when this process has the focus
		/// </summary>
		public event Action OnFocusGained;

		/// <summary>
		/// Event raised when this process lose focus
		/// </summary>
		public event Action OnFocusLost;


        private bool _IsFocused;
        /// <summary>
        /// Whether this process currently has the focus
        /// </summary>
		public bool IsFocused
        {
            get
            {
                return _IsFocused;
            }
            private set
            {
                _IsFocused = value;
            }
        }

        /// <summary>
        /// Initialize the poller
        /// </summary>
        /// <param name="timerInterval">Interval between polls. (Lower value will increase performance cost)</param>
		public WindowStatePoller(TimeSpan timerInterval)
		{
			this.mTimer = new Timer(timerInterval.TotalMilliseconds);
			this.mTimer.Elapsed += this.MTimerElapsed;
			this.activeWindowChecker = new ProcessHelper(Process.GetCurrentProcess());
            // Starting as focused means no gain event fires on the first tick if the window is
            // already active, only a loss event if it is not.
            this.IsFocused = true;
		}

        /// <summary>
        /// Start polling
        /// </summary>
		public void Start()
		{
			this.mTimer.Start();
		}

		private void MTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can overlap; the
			// lock keeps the check, the events and the state update in order.
			lock (this.mTimer)
			{
				bool actualIsFocused = activeWindowChecker.IsActiveWindow();

				if (actualIsFocused && !IsFocused)
				{
					if (OnFocusGained != null) OnFocusGained();
				}
				else if (!actualIsFocused && IsFocused)
				{
                    if (OnFocusLost != null) OnFocusLost();
				}

				// The state is updated after the events, so a handler that reads IsFocused still
				// sees the old value. Comparing against the stored state means each change raises
				// exactly one event, not one per tick.
				IsFocused = actualIsFocused;
			}
		}


        /// <summary>
        /// Dispose poller
        /// </summary>
        public void Dispose()
        {
            if (mTimer != null)
            {
                // Taking the same lock lets a running tick finish before the timer is disposed.
                lock (mTimer)
                {
                    mTimer.Stop();
                    mTimer.Dispose();
                }
            }
        }
    }
}
