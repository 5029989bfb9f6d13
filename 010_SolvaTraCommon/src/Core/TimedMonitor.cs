using System;
using System.Threading;
using SolvaTra.Common.Log;

namespace SolvaTra.Common.Core
{
    /// <summary>
    /// Runs IterateMonitor every TimerInterval on a pool thread, skipping ticks while paused and
    /// ending once stopped. When an iteration reports a change, the next one is a full interval later.
    /// </summary>
    public abstract class TimedMonitor
    {
        private readonly object _timerLock = new object();
        private Timer _timer;
        private int _running;

        protected abstract TimeSpan TimerInterval { get; }
        protected abstract bool IsPaused { get; }
        protected abstract bool IsStopped { get; }
        protected abstract bool StartImmediately { get; }

        /// <summary>
        /// One round of monitoring; true when the monitored state changed.
        /// </summary>
        protected abstract bool IterateMonitor();

        public void Start()
        {
            lock (_timerLock)
            {
                if (_timer != null)
                {
                    return;
                }

                _timer = new Timer(OnTick, null, StartImmediately ? TimeSpan.Zero : TimerInterval, TimerInterval);
            }
        }

        private void OnTick(object state)
        {
            if (IsStopped)
            {
                lock (_timerLock)
                {
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                }

                return;
            }

            // A tick that comes while the previous iteration still runs is dropped.
            if (IsPaused || Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                return;
            }

            try
            {
                if (IterateMonitor())
                {
                    lock (_timerLock)
                    {
                        if (_timer != null)
                        {
                            _timer.Change(TimerInterval, TimerInterval);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Monitor {0} failed: {1}", GetType().Name, ex);
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
            }
        }
    }
}
