namespace AldeLin.Login
{
    /// <summary>
    /// Holds the token and user from an O365 sign-in.
    /// </summary>
    public class O365AuthResult
    {
        public O365AuthResult(string token, string user)
        {
            Token = token;
            User = user;
        }

        /// <summary>
        /// The token has a public setter so it can be replaced.
        /// </summary>
        public string Token { get; set; }

        public string User { get; private set; }
    }
}
