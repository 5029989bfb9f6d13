/*
 * Wraps one event so callers can subscribe to it and raise it through InvokeEvent.
 */
using System;
using System.Runtime.CompilerServices;

namespace SolvaTra.Common.Utilities
{
    public class EventHolder<T> where T : EventArgs
    {
        public event EventHandler<T> Event;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InvokeEvent(object sender, T e)
        {
            // Copying the delegate first means a handler removed on another thread cannot null it
            // between the check and the call.
            EventHandler<T> ev = Event;

            ev?.Invoke(sender, e);
        }
    }
}
