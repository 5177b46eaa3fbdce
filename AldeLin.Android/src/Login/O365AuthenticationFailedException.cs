/*
 * Exception raised when O365 authentication fails; its default message is the localized
 * ERROR_O365_AUTH_FAILED_RELOGIN string.
 */
using AldeLin.Resources.Strings;
using System;

namespace AldeLin.Login
{
    class O365AuthenticationFailedException : Exception
    {
        public O365AuthenticationFailedException()
            : base(Strings.ERROR_O365_AUTH_FAILED_RELOGIN)
        {
        }

        public O365AuthenticationFailedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Puts the inner exception's message on a new line after the localized text and keeps the
        /// exception as InnerException.
        /// </summary>
        public O365AuthenticationFailedException(Exception ex) : base(Strings.ERROR_O365_AUTH_FAILED_RELOGIN + "\n" + ex.Message, ex)
        {
        }
    }
}
