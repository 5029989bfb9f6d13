/*
 * Server exception type whose constructor forwards error code, messages, parameters and inner
 * exception unchanged to JiveServerException, so callers can catch it separately.
 */
using SolvaTra.Common.Utilities;
using System;
using SolvaTra.Common.Exceptions;

namespace SolvaTra.Common.Exceptions
{
    public class FileAlreadyExistsException : JiveServerException
    {
        public FileAlreadyExistsException(int errorCode, string message, string innerErrorMessage, JsonObject parameters, Exception inner)
            : base(errorCode, message, innerErrorMessage, parameters, inner)
        {
        }     
    }
}
