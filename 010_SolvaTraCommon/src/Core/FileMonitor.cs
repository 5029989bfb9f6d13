using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Core
{
    /// <summary>
    /// A class that runs registered monitors periodically on a single shared timer.
    /// </summary>
    public class FileMonitor
    {
        /// <summary>
        /// All the existing registrations.
        /// </summary>
        private readonly Dictionary<string, MonitorRegistration> registerations;

        /// <summary>
        /// The master timer that triggers all the monitoring.
        /// </summary>
        private Timer masterTimer;

        /// <summary>
        /// Gets the document state.
        /// </summary>
        public DocumentState DocumentState { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileMonitor" /> class.
        /// </summary>
        public FileMonitor(DocumentState documentState)
        {
            // The registration table is created before the argument check, so it is never null,
            // even when the constructor throws.
            this.registerations = new Dictionary<string, MonitorRegistration>();
            ArgChecker.AssertArgNotNull(documentState, "documentState");
            this.DocumentState = documentState;
        }

        /// <summary>
        /// Registers the monitor.
        /// </summary>
        /// <param name="registrationName">Name of the registration.</param>
        /// <param name="interval">The interval.</param>
        /// <param name="onElapsed">Performs on elapsed.</param>
        /// <param name="runOnStart">Whether to run the monitor once right away.</param>
        public void RegisterMonitor(string registrationName, TimeSpan interval, Func<DocumentState, bool> onElapsed, bool runOnStart)
        {
            ArgChecker.AssertArgNotNullOrEmpty(registrationName, "registrationName");
            ArgChecker.AssertArgNotNull(onElapsed, "onElapsed");

            lock (this.registerations)
            {
                // Prepare our registration object.
                MonitorRegistration registration = new MonitorRegistration();
                registration.Name = registrationName;
                registration.Interval = interval;
                registration.OnElapsed = onElapsed;
                registration.SecondsPassed = 0d;

                // All of the timers start at the same time; we monitor the accumulated
                // time in all timers (only one Timer object) and check whether the
                // elapsed time for each specific timer is > its interval value or not.
                double intervalInMilliseconds = interval.TotalMilliseconds;
                // The first registration fixes the tick length to its own interval, so one tick
                // equals one full interval and ActualInterval is 1.
                if (this.masterTimer == null)
                {
                    // This is the first timer that was added. Set the master timer interval to
                    // the time of this timer and start it.
                    this.masterTimer = new Timer();
                    this.masterTimer.Interval = intervalInMilliseconds;
                    this.masterTimer.Elapsed += this.TimerElapsed;
                    this.masterTimer.Start();
                    registration.ActualInterval = 1d;
                }
                else
                {
                    // We only need one timer running, but several registrations are possible.
                    // Set the timer to the GCD value.
                    double masterTimerInterval = this.masterTimer.Interval;
                    // Despite the name, this value is in milliseconds. The timer interval, the GCD
                    // and ActualInterval all share that unit.
                    double masterTimerIntervalInSeconds = masterTimerInterval;
                    // Example: with a 6000 ms tick and a new 4000 ms interval, the GCD is 2000 ms.
                    // The existing registration then needs 3 ticks, and the new one needs 2.
                    double newTimerInterval = CalcGCD(masterTimerIntervalInSeconds, intervalInMilliseconds);
                    // An exact comparison is fine here. CalcGCD returns the old value unchanged
                    // whenever it already divides the new interval.
                    if (newTimerInterval != masterTimerIntervalInSeconds)
                    {
                        // Change all the other registrations, they are now counted according to the
                        // GCD time.
                        foreach (MonitorRegistration reg in this.registerations.Values)
                        {
                            // newInterval is now the GCD, the previous interval is the master timer
                            // value.
                            double newTimerElapsed = reg.SecondsPassed * (masterTimerIntervalInSeconds / newTimerInterval);
                            reg.SecondsPassed = newTimerElapsed;
                            double newInterval = reg.ActualInterval * (masterTimerIntervalInSeconds / newTimerInterval);
                            reg.ActualInterval = newInterval;
                        }

                        // Changing Interval on a running System.Timers.Timer restarts its
                        // countdown, so the partial tick in progress is dropped.
                        this.masterTimer.Interval = newTimerInterval;
                    }

                    // This is the number of master ticks before this registration fires, for
                    // example 4000 / 2000 = 2.
                    registration.ActualInterval = intervalInMilliseconds / newTimerInterval;
                }

                // Registering a name that already exists replaces the old entry. That entry's
                // counts are rescaled, then the entry is overwritten.
                this.registerations[registrationName] = registration;
                LoggerManager.Logger.Info("FileMonitor registration successful: name {0}, master elapsed {1}", registration.Name, registration.Interval);
            }

            // The start run happens outside the lock and off this thread, so the caller is not
            // blocked. It does not reset the tick count of this registration.
            if (runOnStart)
            {
                LoggerManager.Logger.Info("Running monitor on start: {0}", registrationName);
                AsyncRunner.RunAsync(
                    () => onElapsed(this.DocumentState),
                    (ex) =>
                        {
                            if (ex != null)
                            {
                                LoggerManager.Logger.Error("Exception from onElapsed worker for registration {0}: {1}", registrationName, ex);
                            }
                        });
            }
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // Stop neither takes the lock nor waits for callbacks already queued, so a tick can
            // still arrive during or just after it.
            if (this.masterTimer != null)
            {
                this.masterTimer.Close();
                this.masterTimer.Dispose();
                this.masterTimer = null;
            }

            lock (this.registerations)
            {
                // After a Stop, the next RegisterMonitor creates a fresh timer sized to its own
                // interval.
                this.registerations.Clear();
            }
        }

        /// <summary>
        /// Removes the monitor.
        /// </summary>
        /// <param name="registrationName">Name of the registration.</param>
        public void RemoveMonitor(string registrationName)
        {
            ArgChecker.AssertArgNotNullOrEmpty(registrationName, "registrationName");

            lock (this.registerations)
            {
                if (this.registerations.ContainsKey(registrationName))
                {
                    this.registerations.Remove(registrationName);
                }
            }
        }

        /// <summary>
        /// Calculates the GCD.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>GCD.</returns>
        private static double CalcGCD(double a, double b)
        {
            // The modulo recursion works on doubles. Intervals that are not whole multiples of a
            // common step can shrink the tick to a tiny value, which makes the timer fire very
            // often.
            if (a == 0)
            {
                return b;
            }

            if (b == 0)
            {
                return a;
            }

            if (a > b)
            {
                return CalcGCD(a % b, b);
            }
            else
            {
                return CalcGCD(a, b % a);
            }
        }

        /// <summary>
        /// Timers the elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        private void TimerElapsed(object sender, ElapsedEventArgs args)
        {
            // A callback runs on a thread-pool thread, and the lock guards against RegisterMonitor
            // rescaling or replacing entries mid-loop. Removing an entry inside OnElapsed is safe
            // because the handler runs later, after this lock is released.
            lock (this.registerations)
            {
                // Pause, no monitoring will be performed.
                if (this.DocumentState.IsMonitorPaused)
                {
                    return;
                }

                foreach (string registrationName in this.registerations.Keys)
                {
                    // Get the current registration object.
                    MonitorRegistration registration = this.registerations[registrationName];
                    // Despite its name, SecondsPassed counts master ticks, not seconds.
                    double timeElapsed = registration.SecondsPassed + 1;
                    registration.SecondsPassed = timeElapsed;
                    // The comparison is >= rather than ==, because rescaling can leave a
                    // fractional ActualInterval.
                    if (timeElapsed >= registration.ActualInterval)
                    {
                        // Elapsed time for this specific registration - time to perform.
                        registration.SecondsPassed = 0d;
                        LoggerManager.Logger.Info("Timer {0} occurred.", registration.Name);

                        AsyncRunner.RunAsync(
                            () => registration.OnElapsed(this.DocumentState),
                            (ex) =>
                                {
                                    if (ex != null)
                                    {
                                        LoggerManager.Logger.Error("Exception from worker: {0} {1}", registration.Name, ex);
                                    }
                                });
                    }
                }
            }
        }

        /// <summary>
        /// A single monitor registration.
        /// </summary>
        private sealed class MonitorRegistration
        {
            /// <summary>
            /// Gets or sets the registration name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the requested interval.
            /// </summary>
            public TimeSpan Interval { get; set; }

            /// <summary>
            /// Gets or sets the action performed when the interval elapses.
            /// </summary>
            public Func<DocumentState, bool> OnElapsed { get; set; }

            /// <summary>
            /// Gets or sets the number of master timer ticks counted so far.
            /// </summary>
            public double SecondsPassed { get; set; }

            /// <summary>
            /// Gets or sets the interval in master timer ticks.
            /// </summary>
            public double ActualInterval { get; set; }
        }
    }
}
