/*
 * Server exception whose message is always the fixed text "No connection to the server.", with or
 * without an inner exception.
 */
using System;

namespace SolvaTra.Common.Exceptions
{
    public class DisconnectedServerException : JiveServerException
    {
        private const string ExeceptionMessage = "No connection to the server.";

        public DisconnectedServerException()
            : base(ExeceptionMessage)
        { }

        public DisconnectedServerException(Exception inner)
            : base(ExeceptionMessage, inner)
        { }
    }
}
