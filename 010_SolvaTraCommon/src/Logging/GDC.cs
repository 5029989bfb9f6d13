/*
 * Marks the current thread's log4net context with an operation Guid under the "GDC" key for the
 * lifetime of a GDC instance, typically inside a using block. Only the instance that finds the
 * slot empty owns it and clears it on Dispose. Later instances on the same thread leave the
 * existing value alone. CurrentGuid reads the slot back and gives null when nothing is set.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace SolvaTra.Common.Logging
{
    public class GDC : IDisposable
    {
        #region Fields

        public const string GuidPropertyName = "GDC";
        private bool _isGood;

        #endregion

        #region Constructors

        public GDC() : this(Guid.NewGuid())
        {
        }

        public GDC(Guid guid)
        {
            Init(guid);
        }

        /// <summary>
        /// A null Guid sets nothing and leaves _isGood false, so Dispose then does nothing.
        /// </summary>
        public GDC(Guid? guid)
        {
            _isGood = guid != null;
            if (guid.HasValue)
                Init(guid.Value);
        }

        #endregion

        #region Properties

        public static Guid? CurrentGuid
        {
            get
            {
                return ThreadContext.Properties[GuidPropertyName] as Guid?;
            }
        }

        #endregion

        #region Methods

        private void Init(Guid guid)
        {
            if (ThreadContext.Properties[GuidPropertyName] == null)
            {
                _isGood = true;
                ThreadContext.Properties[GuidPropertyName] = guid;
            }
            else
            {
                // Not owning the value keeps Dispose from clearing the outer scope's Guid; an
                // equal Guid counts as a harmless nested scope, and only a different one is warned
                // about with a stack trace.
                _isGood = false;
                if (!ThreadContext.Properties[GuidPropertyName].Equals(guid))
                    _log.WarnFormat("Attempt to set operation guid when it already exist [{0}]", new StackTrace());
            }
        }

        public void Dispose()
        {
            if (_isGood)
            {
                ThreadContext.Properties[GuidPropertyName] = null;
            }
        }

        #endregion

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
