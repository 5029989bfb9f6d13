namespace SolvaTra.Common.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Carries an upload warning as an exception. The constructors pass everything straight to
    /// SolvaTraException.
    /// </summary>
    public class SolvaTraFileUploadWarningException : SolvaTraException
    {
        public SolvaTraFileUploadWarningException() {
        }

        public SolvaTraFileUploadWarningException(string message) : base(message) {
        }

        public SolvaTraFileUploadWarningException(string message, Exception inner) : base(message, inner) {
        }

        protected SolvaTraFileUploadWarningException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
