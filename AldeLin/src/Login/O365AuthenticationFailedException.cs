using AldeLin.Resources.Strings;
using System;

namespace AldeLin.Login
{
    /// <summary>
    /// Both message-setting constructors start from the shared relogin prompt.
    /// </summary>
    public class O365AuthenticationFailedException : Exception
    {
        public O365AuthenticationFailedException() : base(Strings.ERROR_O365_AUTH_FAILED_RELOGIN) { }

        public O365AuthenticationFailedException(string message) : base(message) { }

        /// <summary>
        /// The inner message goes on a new line after the prompt, so ex must not be null.
        /// </summary>
        public O365AuthenticationFailedException(Exception ex)
            : base(Strings.ERROR_O365_AUTH_FAILED_RELOGIN + "\n" + ex.Message, ex)
        {
        }
    }
}
