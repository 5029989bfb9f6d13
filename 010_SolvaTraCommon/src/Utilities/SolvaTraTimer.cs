using System;
using System.Threading;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// A simple timer class which invokes the callback periodically
    /// </summary>
    public class SolvaTraTimer
    {
        #region Private Members

        readonly string name;
        Thread thread;
        readonly AutoResetEvent waitHandle;

        /// <summary>
        /// Interval is read on the timer thread on every cycle, so a change applies from the next
        /// wait.
        /// </summary>
        TimeSpan interval;
        bool enabled;

        #endregion Private Members

        #region Properties

        /// <summary>
        /// Occurs when the interval is elapsed
        /// </summary>
        public event Action Elapsed;

        /// <summary>
        /// The time between each elapse
        /// </summary>
        
        public TimeSpan Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        /// <summary>
        /// Flag indicating the timer is started
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            private set { enabled = value; }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initialize the timer
        /// </summary>
        /// <param name="name"></param>
        public SolvaTraTimer(string name = "Timer")
        {
            this.waitHandle = new AutoResetEvent(false);
            this.name = name;
            this.Interval = TimeSpan.FromMilliseconds(100);

            // The thread is not marked as a background thread, so a started timer keeps the
            // process alive until Stop is called.
            Thread t = new Thread(DoWork);
            t.Name = name;

            thread = t;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Start the timer
        /// </summary>
        public void Start()
        {
            SolvaTra.Common.Log.LoggerManager.Logger.Debug("starting timer {0}", name);
            // A Thread can be started only once, so a Start after Stop runs a new thread; a Start
            // while running only signals.
            if (!Enabled)
            {
                Enabled = true;
                if ((thread.ThreadState & ThreadState.Unstarted) == 0)
                {
                    thread = new Thread(DoWork) { Name = name };
                }
                thread.Start();
            }
            else
            {
                Enabled = true;
                waitHandle.Set();
            }

            Enabled = true;
        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        /// <param name="waitForFinish">Wait until the background thread is finished</param>
        public void Stop(bool waitForFinish = true)
        {
            Enabled = false;

            SolvaTra.Common.Log.LoggerManager.Logger.Debug("Stopping timer {0}", name);

            // Wakes the timer thread from its wait so it sees Enabled is false without waiting out
            // the interval.
            waitHandle.Set();

            // With false, Elapsed may still be running on the timer thread after Stop returns.
            if (waitForFinish)
            {
                thread.Join();
            }
        }

        #endregion Public Methods

        #region Private Methods
        void DoWork()
        {
            // Elapsed runs once right away at start, then once per interval after each run, so the
            // period is the interval plus the time handlers take.
            while (Enabled)
            {
                if (Elapsed != null)
                {
                    try
                    {
                        Elapsed();
                    }
                    catch (Exception e)
                    {
                        SolvaTra.Common.Log.LoggerManager.Logger.Error("Got error in the timer thread: {0}", e);
                    }
                }

                // A Set from Start or Stop ends the wait early and causes an extra run if the
                // timer is still enabled.
                waitHandle.WaitOne(Interval);
            }
        }
        #endregion Private Methods
    }
}
