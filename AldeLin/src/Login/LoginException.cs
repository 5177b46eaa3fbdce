using System;

namespace AldeLin.Login
{
    public class LoginException : Exception
    {
        /// <summary>
        /// Tells callers whether credentials were accepted before the failure happened.
        /// </summary>
        public bool UserAuthenticated { get; private set; }

        public LoginConfiguration LoginConfiguration { get; private set; }

        /// <summary>
        /// Takes the message from the inner exception, so ex must not be null.
        /// </summary>
        public LoginException(bool userAuthenticated, Exception ex, LoginConfiguration loginConfiguration)
            : base(ex.Message, ex)
        {
            UserAuthenticated = userAuthenticated;
            LoginConfiguration = loginConfiguration;
        }
    }
}
