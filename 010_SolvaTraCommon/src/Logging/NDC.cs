using System;
using log4net;

namespace SolvaTra.Common.Logging
{
    /// <summary>
    /// Nested diagnostic context: a per-thread stack of context messages that log4net writes
    /// with each event (%ndc / %property{NDC}).
    /// </summary>
    public static class NDC
    {
        private const string StackName = "NDC";

        /// <summary>
        /// The whole stack as one space-separated string, or null when the stack is empty.
        /// </summary>
        public static string Current
        {
            get
            {
                var stack = ThreadContext.Stacks[StackName];
                return stack.Count == 0 ? null : stack.ToString();
            }
        }

        /// <summary>
        /// Pushes a message (formatted with args when any are given); disposing the result pops it.
        /// </summary>
        public static IDisposable Push(string message, params object[] args)
        {
            string text = args != null && args.Length > 0 ? string.Format(message, args) : message;
            return ThreadContext.Stacks[StackName].Push(text);
        }

        /// <summary>
        /// Removes the top message and returns it; an empty stack gives an empty string.
        /// </summary>
        public static string Pop()
        {
            return ThreadContext.Stacks[StackName].Pop();
        }
    }
}
