/*
 * Exception for a badly formed server address. Its parameterless and inner-only constructors use a
 * localized default message from the string resources.
 */
using AldeLin.Resources.Strings;
using System;
namespace AldeLin.WebService.Exceptions
{
    public class InvalidServerFormatException : Exception
    {
        /// <summary>
        /// Read once when the type is initialized and reused by each constructor that takes no
        /// message.
        /// </summary>
        private static string _DefaultErrorMessage = Strings.ERROR_LOGIN_INVALID_SERVER_FORMAT;

        public InvalidServerFormatException() : base(_DefaultErrorMessage)
        {}

        public InvalidServerFormatException(string message) : base(message)
        {}

        public InvalidServerFormatException(string message, Exception innerException) : base(message, innerException)
        {}

        public InvalidServerFormatException(Exception innerException) : base(_DefaultErrorMessage, innerException)
        {
        }
    }
}
