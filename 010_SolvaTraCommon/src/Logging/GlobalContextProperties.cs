/*
 * Exposes log4net's global context properties through an indexer that wraps any stored
 * IFixingRequired value in a FixingWrapper and unwraps it on read, so callers get back the object
 * they stored. Remove and Clear pass straight through to the log4net collection.
 */
using log4net.Core;
using log4net.Util;

namespace SolvaTra.Common.Logging
{
    public sealed class GlobalContextProperties
    {
        #region Fields

        private readonly log4net.Util.GlobalContextProperties _props;

        #endregion

        #region Constructors
        internal GlobalContextProperties(log4net.Util.GlobalContextProperties props)
        {
            _props = props;
        }

        #endregion

        #region Methods
        public void Remove(string key)
        {
            _props.Remove(key);
        }

        public void Clear()
        {
            _props.Clear();
        }

        public object this[string key]
        {
            get
            {
                object value = _props[key];

                // Remove the decorator if we have one.
                // Internal log4net handling causes nulls to break this logic, so
                // FixingWrapper will indicate on it's own.
                var decorator = value as FixingWrapper;
                // Only a FixingWrapper is unwrapped; any other value, including null for a missing
                // key, is returned as stored.
                if (decorator != null)
                {
                    value = decorator.Object;
                }

                return value;
            }
            set
            {
                _props[key] = value is IFixingRequired
                    ? new FixingWrapper((IFixingRequired) value)
                    : value;
            }
        }

        #endregion
    }
}
