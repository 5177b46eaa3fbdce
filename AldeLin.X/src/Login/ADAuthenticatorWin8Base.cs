/*
 * Acquires Office 365 access tokens through the MSAL public client, either by interactive sign-in
 * with a login hint or by silent refresh for a cached account matched by user name. Each call
 * builds a new public client application for the tenant authority and redirect URI. When
 * _SignInWebView is set, the client's web UI and HTTP traffic go through it. The MSAL result is
 * turned into an O365AuthResult holding the authorization header and the account user name, and
 * subclasses add platform details through two empty virtual hooks.
 */
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AldeLin.Login
{
    public abstract class ADAuthenticatorWin8Base : ADAuthenticatorBase, IADAuthenticator
    {
        // The sign-in stand-in the setting ALDELIN_O365_SIGNIN names (stubs/SignIn), or null: the sign-in service.
        private readonly SignIn.SignInWebView _SignInWebView = SignIn.SignInWebView.FromSetting();

        public ADAuthenticatorWin8Base(string o365TenantID, string o365AppID, string o365RedirectUri, string o365AppIDUri) : base(o365TenantID, o365AppID, o365RedirectUri, o365AppIDUri)
        {
        }

        /// <summary>
        /// Blocks on the async call through .Result, so a failure surfaces wrapped in an
        /// AggregateException.
        /// </summary>
        public virtual O365AuthResult GetToken(string o365Email)
        {
            return GetTokenAsync(o365Email).Result;
        }

        public virtual O365AuthResult RefreshToken(string user)
        {
            return RefreshTokenAsync(user).Result;
        }

        protected async Task<O365AuthResult> GetTokenAsync(string o365Email)
        {
            IPublicClientApplication publicClientApp = CreateClientBuilder();
            return CreateO365Result(await AcquireTokenInteractive(publicClientApp, o365Email));
        }

        private async Task<AuthenticationResult> AcquireTokenInteractive(IPublicClientApplication publicClientApp, string o365Email)
        {
            // Requests the /.default scope of the app ID URI, meaning the permissions configured
            // for that application.
            string[] scopes = new string[] { _O365AppIDUri + "/.default" };
            AcquireTokenInteractiveParameterBuilder builder = publicClientApp.AcquireTokenInteractive(scopes)
                                                                             .WithLoginHint(o365Email);
            // The subclass hook runs before any custom web UI is attached.
            AddPlatformSpecificMethods(builder);
            if (_SignInWebView != null)
            {
                builder.WithCustomWebUi(_SignInWebView);
            }
            return await builder.ExecuteAsync().ConfigureAwait(false);
        }

        protected async Task<O365AuthResult> RefreshTokenAsync(string user)
        {
            IPublicClientApplication publicClientApp = CreateClientBuilder();

            var accounts = await publicClientApp.GetAccountsAsync();
            // Matches the cached account by lower-casing both names; if none matches, firstAccount
            // is null and is passed on as it is.
            var firstAccount = accounts.FirstOrDefault((x) => x.Username.ToLower() == user.ToLower());

            return CreateO365Result(await publicClientApp.AcquireTokenSilent(GetScope(_O365AppIDUri), firstAccount)
                .ExecuteAsync());
        }

        /// <summary>
        /// The same "/.default" scope as the interactive sign-in asks for.
        /// </summary>
        private static string[] GetScope(string o365AppIDUri)
        {
            return new string[] { o365AppIDUri + "/.default" };
        }

        private IPublicClientApplication CreateClientBuilder()
        {
            // The true argument asks MSAL to validate the tenant authority.
            var publicClientApp = PublicClientApplicationBuilder.Create(_O365AppID)
                                        .WithAuthority($"https://login.microsoftonline.com/{_O365TenantID}", true)
                                        .WithRedirectUri(_O365RedirectUri);
            // No broker: MSAL's default (its WithBroker(false) throws in the package's desktop build this one runs on).
            CreatePlatformParameter(publicClientApp);
            if (_SignInWebView != null)
            {
                publicClientApp.WithHttpClientFactory(_SignInWebView);
            }
            return publicClientApp.Build();
        }

        private static O365AuthResult CreateO365Result(AuthenticationResult authenticationResult)
        {
            return CreateO365Result(authenticationResult.CreateAuthorizationHeader(), authenticationResult.Account.Username);
        }

        /// <summary>
        /// Empty by default; override it to add platform-specific interactive options.
        /// </summary>
        protected virtual void AddPlatformSpecificMethods(AcquireTokenInteractiveParameterBuilder builder)
        {

        }

        /// <summary>
        /// Empty by default; override it to configure the builder for a platform before it is
        /// built.
        /// </summary>
        protected virtual void CreatePlatformParameter(PublicClientApplicationBuilder builder)
        {

        }

    }
}
