/*
 * Exception type for file overwrite failures; each constructor only forwards its arguments to
 * SolvaTraException.
 */
namespace SolvaTra.Common.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Serializable, with the protected constructor below rebuilding the exception from
    /// SerializationInfo.
    /// </summary>
    [Serializable]
    public class SolvaTraFileOverwriteException : SolvaTraException
    {
        public SolvaTraFileOverwriteException() {
        }

        public SolvaTraFileOverwriteException(string message) : base(message) {
        }

        public SolvaTraFileOverwriteException(string message, Exception inner) : base(message, inner) {
        }

        protected SolvaTraFileOverwriteException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
