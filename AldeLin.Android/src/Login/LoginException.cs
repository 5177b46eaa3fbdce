/*
 * Carries a login failure upward, keeping the inner exception's message and cause, whether the
 * user had already authenticated, and the login configuration in use.
 */
using System;
using AldeLin.Utils;

namespace AldeLin.Login
{
    public class LoginException : Exception
    {
        public bool UserAuthenticated { get; private set; }
        public LoginConfiguration LoginConfiguration { get; private set; }

        public LoginException(bool userAuthenticated, Exception ex, LoginConfiguration loginConfiguration)
            : base(ex.Message, ex)
        {
            this.UserAuthenticated = userAuthenticated;
            this.LoginConfiguration = loginConfiguration;
        }
    }
}
