/*
 * Carries a Jive server's error reply as an exception. The full constructor keeps the numeric
 * code, the server's inner message and its JSON parameters beside the message and cause. The two
 * shorter ones leave ErrorCode at 0 and the other two null.
 */
using System;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Exceptions
{
    /// <summary>
    /// An error answered by a Jive server: its error code, message and parameters.
    /// </summary>
    public class JiveServerException : SolvaTraException
    {
        public JiveServerException(string message) : base(message)
        {
        }

        public JiveServerException(string message, Exception inner) : base(message, inner)
        {
        }

        public JiveServerException(int errorCode, string message, string innerErrorMessage, JsonObject parameters, Exception inner)
            : base(message, inner)
        {
            this.ErrorCode = errorCode;
            this.InnerErrorMessage = innerErrorMessage;
            this.Parameters = parameters;
        }

        public int ErrorCode { get; private set; }
        public string InnerErrorMessage { get; private set; }
        public JsonObject Parameters { get; private set; }
    }
}
