/*
 * Exception with a cached default message from a localized resource, plus a settable IsBadRequest
 * flag that no constructor assigns.
 */
using System;

namespace AldeLin.WebService.Exceptions
{
    public class InvalidServerOrInstanceException : Exception
    {
        /// <summary>
        /// Read once when the class is first used, so later resource-culture changes do not affect
        /// this default.
        /// </summary>
        private static string _DefaultErrorMessage = Resources.Strings.Strings.ERROR_LOGIN_INVALID_SERVER_OR_INSTANCE;

        /// <summary>
        /// Defaults to false; callers must set it after construction.
        /// </summary>
        public bool IsBadRequest { get; set; }

        public InvalidServerOrInstanceException() : base(_DefaultErrorMessage) { }

        public InvalidServerOrInstanceException(string message) : base(message) { }

        public InvalidServerOrInstanceException(string message, Exception innerException) : base(message, innerException) { }

        public InvalidServerOrInstanceException(Exception innerException) : base(_DefaultErrorMessage, innerException) { }
    }
}
