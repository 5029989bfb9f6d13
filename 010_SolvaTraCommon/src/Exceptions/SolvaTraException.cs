using System;
using System.Runtime.Serialization;

namespace SolvaTra.Common.Exceptions
{
    /// <summary>
    /// The base of the add-in's own errors.
    /// </summary>
    [Serializable]
    public class SolvaTraException : Exception
    {
        public SolvaTraException()
        {
        }

        public SolvaTraException(string message) : base(message)
        {
        }

        public SolvaTraException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SolvaTraException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The server could not be reached (no network, server down).
    /// </summary>
    [Serializable]
    public class SolvaTraOfflineException : SolvaTraException
    {
        public SolvaTraOfflineException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SolvaTraOfflineException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The login process created an account that already existed.
    /// </summary>
    [Serializable]
    public class DuplicateAccountCreatedException : SolvaTraException
    {
        public DuplicateAccountCreatedException() : base("The account already exists.")
        {
        }

        protected DuplicateAccountCreatedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
