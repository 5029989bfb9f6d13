namespace SolvaTra.Common.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An exception that occurs when a server file cannot be updated
    /// </summary>
    [Serializable]
    public class SolvaTraFileUpdateException : SolvaTraException
    {
        /// <summary>
        /// Signals that a server file could not be updated. It is serializable and has the standard
        /// four constructors.
        /// </summary>
        public SolvaTraFileUpdateException() {
        }

        public SolvaTraFileUpdateException(string message) : base(message) {
        }

        public SolvaTraFileUpdateException(string message, Exception inner) : base(message, inner) {
        }

        protected SolvaTraFileUpdateException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
