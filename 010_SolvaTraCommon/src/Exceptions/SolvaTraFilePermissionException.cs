/*
 * Exception type for file permission failures; each constructor passes its arguments unchanged to
 * SolvaTraException.
 */
namespace SolvaTra.Common.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    public class SolvaTraFilePermissionException : SolvaTraException
    {
        public SolvaTraFilePermissionException() {
        }

        public SolvaTraFilePermissionException(string message) : base(message) {
        }

        public SolvaTraFilePermissionException(string message, Exception inner) : base(message, inner) {
        }

        /// <summary>
        /// Hands SerializationInfo and StreamingContext to the base class, which rebuilds the
        /// exception state from them.
        /// </summary>
        protected SolvaTraFilePermissionException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
