/*
 * Makes token calls on a Windows-8-style authenticator base blocking, and forces a fresh sign-in
 * for interactive token requests. GetToken and RefreshToken run their async counterparts on a
 * thread-pool task, wait for it, and return whatever result it stored. HasThreadAccess is constant
 * true, so the base synchronous paths are never taken.
 */
using Microsoft.Identity.Client;
using AldeLin.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace AldeLin.Login
{
    public abstract class ADAuthenticatorX : ADAuthenticatorWin8Base
    {
        private bool HasThreadAccess { get { return true; } }

        public ADAuthenticatorX(string o365TenantID, string o365AppID, string o365RedirectUri, string o365AppIDUri) : base(o365TenantID, o365AppID, o365RedirectUri, o365AppIDUri)
        {
        }

        public override O365AuthResult GetToken(string o365Email)
        {
            if (!HasThreadAccess)
                return base.GetToken(o365Email);

            // Waiting on a Task.Run task blocks the caller until GetTokenAsync finishes. A failure
            // surfaces from Wait wrapped in an AggregateException, and res stays null if the async
            // call returns null.
            O365AuthResult res = null;
            Task.Run(async () =>
            {
                res = await GetTokenAsync(o365Email);
            }).Wait();
            return res;
        }

        public override O365AuthResult RefreshToken(string user)
        {
            if (!HasThreadAccess)
                return base.RefreshToken(user);

            O365AuthResult token = null;

            // This is the same blocking pattern as GetToken, applied to RefreshTokenAsync.
            Task.Run(async () =>
            {
                token = await RefreshTokenAsync(user);
            }).Wait();

            return token;
        }
        protected override void AddPlatformSpecificMethods(AcquireTokenInteractiveParameterBuilder builder)
        {
            base.AddPlatformSpecificMethods(builder);
            // After the base options are added, the login prompt is forced, so the user must enter
            // credentials even if a cached account exists.
            builder.WithPrompt(Prompt.ForceLogin);

        }
    }
}
