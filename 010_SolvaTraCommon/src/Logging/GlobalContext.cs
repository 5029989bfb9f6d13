using System;
using log4net.Core;
using log4net.Util;

namespace SolvaTra.Common.Logging
{
    /// <summary>
    /// This class wraps log4net's <code>GlobalContext</code> to provide 
    /// context-dependent values.
    /// </summary>
    /// <see cref="log4net.GlobalContext"/>
    public static class GlobalContext
    {
        #region Fields

        private static readonly GlobalContextProperties _prop;

        #endregion

        #region Constructors

        static GlobalContext()
        {
            _prop = new GlobalContextProperties(log4net.GlobalContext.Properties);
            // log4net reads this key itself. It is separate from the "HostName" key used by the
            // Hostname property.
            log4net.GlobalContext.Properties["log4net:HostName"] = SystemInfo.HostName;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the global context properties.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The global properties map is a String keyed collection of values that 
        /// will included within every log event created by this logger.
        /// </para>
        /// </remarks>
        /// <value>The global properties.</value>
        public static GlobalContextProperties Properties
        {
            get { return _prop; }
        }

        /// <summary>
        /// The getter casts the stored object. A missing or null entry gives null, and a value that
        /// is not an int throws InvalidCastException.
        /// </summary>
        public static int? ComponentId
        { 
            get { return (int?) _prop["ComponentID"]; }
            set { _prop["ComponentID"] = value; }
        }

        public static int? Version
        {
            get { return (int?)_prop["ComponentVersion"]; }
            set { _prop["ComponentVersion"] = value; }
        }

        /// <summary>
        /// Setting null stores null under the key rather than removing it; use Properties.Remove
        /// for that.
        /// </summary>
        public static string Username
        {
            get { return (string) _prop["UserName"]; }
            set { _prop["UserName"] = value; }
        }

        public static string Hostname
        {
            get { return (string) _prop["HostName"]; }
            set { _prop["HostName"] = value; }
        }

        #endregion
    }
}
