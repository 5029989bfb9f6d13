using SolvaTra.Common.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// A very simple thread pool for performing work on separate threads
    /// </summary>
    public class SolvaTraThreadPool
    {
        #region Private Members

        readonly string name;
        readonly List<Thread> threads;
        /// <summary>
        /// One signal per worker, indexed by the thread's start argument, so a worker can be woken
        /// early instead of waiting out SleepTime.
        /// </summary>
        readonly List<AutoResetEvent> waitHandles;

        /// <summary>
        /// Set by an idle worker once the queue is empty and nothing is in progress; WaitForWork
        /// blocks on it.
        /// </summary>
        readonly AutoResetEvent waitForFinish = new AutoResetEvent(false);

        readonly Queue<Action> pendingActions;

        // Keep track of how many work items are in progress
        int currentWorksInProgress;

        // Control the sleep time when no more work is left
        TimeSpan sleepTime;

        // Flag indicating that the threads are running
        bool isRunning;
        bool isPaused;

        #endregion Private Members

        #region Properties

        /// <summary>
        /// The amount of time to sleep if no work is available before polling again.
        /// </summary>
        public TimeSpan SleepTime
        {
            get { return sleepTime; }
            set { sleepTime = value; }
        }

        /// <summary>
        /// Current number of items being worked on by the threads
        /// </summary>
        public int CurrentWorksInProgress
        {
            get
            {
                return currentWorksInProgress;
            }
        }

        /// <summary>
        /// Number of items waiting to start work
        /// </summary>
        public int PendingActions
        {
            get
            {
                lock (pendingActions)
                {
                    return pendingActions.Count;
                }
            }
        }

        /// <summary>
        /// Flag indicating the thread pool is running
        /// </summary>
        public bool IsRunning
        {
            get { return isRunning; }
            private set { isRunning = value; }
        }

        /// <summary>
        /// Flag indicating the thread pool was paused
        /// </summary>
        public bool IsPaused
        {
            get { return isPaused; }
            private set { isPaused = value; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the ThreadPool class
        /// </summary>
        /// <param name="threadCount"></param>
        /// <param name="threadName"></param>
        public SolvaTraThreadPool(int threadCount, string threadName = null)
        {
            name = threadName;
            SleepTime = TimeSpan.FromMilliseconds(200);

            this.threads = new List<Thread>(threadCount);
            this.waitHandles = new List<AutoResetEvent>(threadCount);
            this.pendingActions = new Queue<Action>();

            // Each thread is created here but only started by Start; a worker and its wait handle
            // share index i.
            for (int i = 0; i < threadCount; i++)
            {
                Thread t = new Thread(DoWork);
                t.IsBackground = true;

                if (!string.IsNullOrEmpty(threadName))
                {
                    t.Name = string.Format("{0}_{1}", threadName, i);
                }

                threads.Add(t);
                waitHandles.Add(new AutoResetEvent(false));
            }
        }

        /// <summary>
        /// Clears the queue of pending actions
        /// </summary>
        public void ClearQueue()
        {
            lock (pendingActions)
            {
                pendingActions.Clear();
            }
        }

        /// <summary>
        /// Queues an item of work
        /// </summary>
        /// <param name="work"></param>
        public void QueueWorkItem(Action work)
        {
            if (work != null)
            {
                lock (pendingActions)
                {
                    pendingActions.Enqueue(work);
                }

                // Every worker is woken because it is not known which one is idle; the extra ones
                // find the queue empty and go back to waiting.
                for (int i = 0; i < waitHandles.Count; i++)
                {
                    waitHandles[i].Set();
                }
            }
        }

        /// <summary>
        /// Starts the threads
        /// </summary>
        public void Start()
        {
            LoggerManager.Logger.Debug("Starting thread {0}", name);
            // A Thread can be started only once, so a Start after Stop replaces each worker that
            // was already started with a new thread; a Start while running only wakes the handles.
            if (!IsRunning)
            {
                IsRunning = true;
                for (int i = 0; i < threads.Count; i++)
                {
                    Thread t = threads[i];
                    if ((t.ThreadState & ThreadState.Unstarted) == 0)
                    {
                        t = new Thread(DoWork);
                        t.IsBackground = true;
                        if (threads[i].Name != null)
                        {
                            t.Name = threads[i].Name;
                        }
                        threads[i] = t;
                    }
                    t.Start(i);
                }
            }
            else
            {
                IsRunning = true;
                for (int i = 0; i < waitHandles.Count; i++)
                {
                    waitHandles[i].Set();
                }
            }
        }

        /// <summary>
        /// Stops the threads
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
            LoggerManager.Logger.Debug("Stopping thread {0}", name);
            // Workers are woken first so they see IsRunning is false right away; otherwise Join
            // could wait up to SleepTime per idle worker.
            for (int i = 0; i < waitHandles.Count; i++)
            {
                waitHandles[i].Set();
            }

            for (int i = 0; i < threads.Count; i++)
            {
                // Join blocks until each worker returns, including one that is still running a
                // long job.
                threads[i].Join();
            }
        }

        /// <summary>
        /// Pausing only stops new items from being taken; a job already running finishes.
        /// </summary>
        public void Pause()
        {
            IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        /// <summary>
        /// Waits for either there is some work to do or timeout
        /// </summary>
        /// <param name="timeout"></param>
        public bool WaitForWork(int timeout = -1)
        {
            // There is work to do or some work is in progress
            if (pendingActions.Count > 0 || currentWorksInProgress > 0)
            {
                // Reset drops any earlier signal so the wait lasts until a worker next finds the
                // pool idle. With the default of -1 it waits with no limit.
                this.waitForFinish.Reset();
                return this.waitForFinish.WaitOne(timeout);
            }

            // There is no work to do now
            return true;
        }

        #endregion Public Methods

        #region Private Methods

        void DoWork(object data)
        {
            try
            {
                while (IsRunning)
                {
                    // The unlocked count is only a quick check; it is read again under the lock
                    // because another worker may have taken the last item in between.
                    if (pendingActions.Count > 0 && !IsPaused)
                    {
                        Action next = null;
                        lock (pendingActions)
                        {
                            if (pendingActions.Count > 0)
                            {
                                // The counter goes up before the item leaves the queue, so an idle
                                // worker never sees both as zero while this item is being taken.
                                Interlocked.Increment(ref currentWorksInProgress);
                                next = pendingActions.Dequeue();
                                if (next == null)
                                {
                                    Interlocked.Decrement(ref currentWorksInProgress);
                                }
                            }
                        }
                        // An item taken just as Stop runs is dropped without being run; the else
                        // below keeps the counter balanced.
                        if (next != null && IsRunning)
                        {
                            try
                            {
                                next();
                            }
                            catch (Exception e)
                            {
                                // A failing job is logged and the worker moves on to the next
                                // item.
                                LoggerManager.Logger.Error("Got error in the thread pool: {0}", e);
                            }
                            finally
                            {
                                Interlocked.Decrement(ref currentWorksInProgress);
                            }
                        }
                        else if (next != null)
                        {
                            Interlocked.Decrement(ref currentWorksInProgress);
                        }
                    }
                    else
                    {
                        // Notify the waiting thread that this thread is about to sleep
                        if (this.pendingActions.Count == 0 && currentWorksInProgress == 0)
                        {
                            // Paused workers also come here, so while items are still queued this
                            // does not signal.
                            this.waitForFinish.Set();
                        }
                        // Wait until stop is called or a new pending action arraives
                        waitHandles[(int)data].WaitOne(SleepTime);
                    }
                }
            }
            catch (Exception e)
            {
                // An error outside a job ends this worker for good; the others keep running.
                LoggerManager.Logger.Error("Got error in the thread pool: {0}", e);
            }
        }

        #endregion Private Methods
    }
}
