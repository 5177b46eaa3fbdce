/*
 * Stores the Azure AD tenant, app ID, redirect URI and app ID URI that derived authenticators are
 * built with. It also offers a static check that turns a received token and user name into an
 * O365AuthResult.
 */
using System;
using AldeLin.Resources.Strings;

namespace AldeLin.Login
{
    public class ADAuthenticatorBase
    {
        protected const string AD_AUTHORITY = "https://login.windows.net/";

        /// <summary>
        /// Bearer string prefix at the beginning of AAD authentication token
        /// </summary>
        private const string BEARER_PREFIX = "Bearer ";

        protected string _O365TenantID;

        protected string _O365AppID;

        protected string _O365RedirectUri;

        protected string _O365AppIDUri;

        protected ADAuthenticatorBase(string o365TenantID, string o365AppID, string o365RedirectUri, string o365AppIDUri)
        {
            _O365TenantID = o365TenantID;
            _O365AppID = o365AppID;
            _O365RedirectUri = o365RedirectUri;
            _O365AppIDUri = o365AppIDUri;
        }

        public static O365AuthResult CreateO365Result(string token, string user)
        {
            // A token must be longer than the bearer prefix to count as present, so a null token,
            // an empty one or one that is exactly the seven characters of the prefix is rejected
            // with an exception.
            if (token == null || token.Length <= BEARER_PREFIX.Length)
            {
                throw new Exception("Token is empty.");
            }
            return new O365AuthResult(token, user);
        }
    }
}
