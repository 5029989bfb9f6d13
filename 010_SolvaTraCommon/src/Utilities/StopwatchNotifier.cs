using System;
using System.Collections.Generic;
using System.Threading;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Runs each registered action once, after its own delay counted from Start; one shared flag
    /// suppresses pending runs.
    /// </summary>
    public class StopwatchNotifier : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public event Action<Exception> Error;

        /// <summary>
        /// Maps each one-shot timer to the delay it gets on Start; the action itself travels as the
        /// timer's state object.
        /// </summary>
        private readonly Dictionary<Timer, TimeSpan> _timers = new Dictionary<Timer, TimeSpan>();
        
        /// <summary>
        /// Checked when a timer fires and again inside the deferred callback, so Cancel, Stop or
        /// Dispose also drops work already handed off.
        /// </summary>
        private bool _cancel;

        public void AddAction(TimeSpan dueTime, Action action)
        {
            if (action != null)
            {
                // A -1 ms due time and period create the timer disarmed, so nothing fires before
                // Start.
                var t = new Timer(OnTick, action, TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
                _timers.Add(t, dueTime);
            }
        }

        public void Start()
        {
            _cancel = false;
            foreach (var t in _timers)
            {
                // The infinite period makes each timer fire once; a repeated Start re-arms every
                // timer from that moment, e.g. a 5 s entry fires 5 s after the latest Start.
                t.Key.Change(t.Value, TimeSpan.FromMilliseconds(-1));
            }
        }

        public void Cancel()
        {
            // Timers stay armed and still fire, but OnTick returns early until Start clears the
            // flag.
            _cancel = true;
        }

        private void OnTick(object state)
        {
            if (_cancel) return;
            var action = state as Action;
            if (action != null)
            {
                SolvaTraContext.Context.InvokeFormAsync(() =>
                {
                    try
                    {
                        if (_cancel) return;
                        action();
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and raised through Error instead of escaping the
                        // invoked callback.
                        _log.Error("Error running action", ex);
                        if (Error != null) Error(ex);
                    }
                });
            }
        }

        public void Dispose()
        {
        	_cancel = true;
            if (_timers != null)
            {
                foreach (var t in _timers)
                {
                    if (t.Key != null) t.Key.Dispose();
                }
                _timers.Clear();
            }
        }

        public void Stop()
        {
            _cancel = true;
            foreach (var key in _timers.Keys)
            {
                // Disarms the timers but keeps them, so Start can arm them again.
                key.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
            }
        }
    }
}
