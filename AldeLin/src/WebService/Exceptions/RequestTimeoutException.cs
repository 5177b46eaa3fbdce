/*
 * Timeout exception with a localized default message. Because it derives from TimeoutException,
 * handlers for that type also catch it, and IsDisconnectedException treats it as a lost
 * connection.
 */
using AldeLin.Resources.Strings;
using System;
namespace AldeLin.WebService.Exceptions
{
    public class RequestTimeoutException : TimeoutException
    {
        /// <summary>
        /// Read once at type initialization and used by the constructors that take no message.
        /// </summary>
        private static string _DefaultErrorMessage = Strings.ERROR_REQUEST_TIMED_OUT;

        public RequestTimeoutException() : base(_DefaultErrorMessage)
        {}

        public RequestTimeoutException(string message) : base(message)
        {}

        public RequestTimeoutException(string message, Exception innerException) : base(message, innerException)
        {}

        public RequestTimeoutException(Exception innerException) : base(_DefaultErrorMessage, innerException)
        {}
    }
}
