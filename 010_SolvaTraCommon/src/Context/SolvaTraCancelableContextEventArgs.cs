using System;

namespace SolvaTra.Common.Context
{
    /// <summary>
    /// Base class for events that interceptors may veto by setting Cancel. EventHolder then skips
    /// the normal handlers.
    /// </summary>
    [Serializable]
    public abstract class SolvaTraCancelableContextEventArgs : SolvaTraContextEventArgs
    {
        /// <summary>
        /// Set to cancel this event
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        protected SolvaTraCancelableContextEventArgs() { }

        /// <summary>
        /// Constructor taking over an already created guid
        /// </summary>
        protected SolvaTraCancelableContextEventArgs(Guid guid) : base(guid) { }       
    }

    
}
