using System;
using log4net.Core;

namespace SolvaTra.Common.Logging
{
    /// <summary>
    /// Represents a decorator for <see cref="IFixingRequired"/> that helps us identify our own
    /// wrapping so that if GlobalContext tries to get the value when null we don't throw.
    /// </summary>
    internal sealed class FixingWrapper : IFixingRequired
    {
        /// <summary>
        /// Only this type is unwrapped by the indexer, so values that merely implement
        /// IFixingRequired are returned as stored.
        /// </summary>
        private readonly IFixingRequired _object;

        public FixingWrapper(IFixingRequired obj)
        {
            _object = obj;
        }

        public IFixingRequired Object
        {
            get { return _object; }
        }

        /// <summary>
        /// log4net calls GetFixedObject when it fixes an event; the call is forwarded to the
        /// wrapped object.
        /// </summary>
        public object GetFixedObject()
        {
            return _object.GetFixedObject();
        }
    }
}
