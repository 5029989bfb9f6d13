/*
 * Dispatches one event-args type in two stages: handlers on Interceptor run first, then handlers
 * on Event. Each subscriber is called separately, so a handler that throws is logged and the rest
 * still run. For cancelable args, an interceptor that sets Cancel stops the Event stage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SolvaTra.Common.Context
{
    public sealed class EventHolder<T> where T : SolvaTraContextEventArgs
    {
        public event EventHandler<T> Interceptor;

        public event EventHandler<T> Event;

        public void InvokeEvent(object sender, T e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // snapshot, even if subscribers change in between.
            EventHandler<T> handler = Interceptor;
            if (handler != null)
            {
                InvokeEvent(handler, sender, e);

                // Cancel is read only after every interceptor has run, so later interceptors still
                // receive the args even when an earlier one cancelled.
                SolvaTraCancelableContextEventArgs cancelEvent = e as SolvaTraCancelableContextEventArgs;
                if (cancelEvent != null && cancelEvent.Cancel)
                {
                    return;
                }
            }

            handler = Event;
            if (handler != null)
            {
                InvokeEvent(handler, sender, e);
            }
        }

        static void InvokeEvent(EventHandler<T> handler, object sender, T e)
        {
            foreach (EventHandler<T> subscribeHandler in handler.GetInvocationList())
            {
                try
                {
                    subscribeHandler(sender, e);
                }
                catch (Exception ex)
                {
                    SolvaTraContext.Log.ErrorFormatEx("Exception in event invocation [{0}] [{1}]", ex,
                       subscribeHandler.Target != null ? subscribeHandler.Target.GetType().Name : "null",
                        subscribeHandler.Method);
                }
            }
        }
    }
}
