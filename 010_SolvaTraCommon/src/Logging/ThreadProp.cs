using System;
using log4net;

namespace SolvaTra.Common.Logging
{
    /// <summary>Sets a named log4net ThreadContext property until the returned scope is disposed (then the earlier value is back).</summary>
    public static class ThreadProp
    {
        public static IDisposable Add(string name, object value)
        {
            object previous = ThreadContext.Properties[name];
            ThreadContext.Properties[name] = value;
            return new Scope(name, previous);
        }

        private sealed class Scope : IDisposable
        {
            private readonly string name;
            private readonly object previous;
            public Scope(string name, object previous) { this.name = name; this.previous = previous; }
            public void Dispose() { if (previous == null) ThreadContext.Properties.Remove(name); else ThreadContext.Properties[name] = previous; }
        }
    }
}
