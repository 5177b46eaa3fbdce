/*
 * Android-specific subclass of the MSAL authenticator base: it gives interactive sign-in the
 * current Android activity as its parent and makes the interactive token request use an embedded
 * web view.
 */
using Android.App;
using Microsoft.Identity.Client;
using AldeLin.Login;

namespace AldeLin.Login
{
    public class ADAuthenticator : ADAuthenticatorX
    {
        public ADAuthenticator(string o365TenantID, string o365AppID, string o365RedirectUri, string o365AppIDUri) : base(o365TenantID, o365AppID, o365RedirectUri, o365AppIDUri)
        {
        }

        protected override void CreatePlatformParameter(PublicClientApplicationBuilder builder)
        {
            // A delegate is passed rather than an activity, so the activity is looked up when MSAL
            // asks for it.
            builder.WithParentActivityOrWindow(() =>
            {
                return Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            });
        }

        protected override void AddPlatformSpecificMethods(AcquireTokenInteractiveParameterBuilder builder)
        {
            // Base options are applied first; the embedded web view is added on top.
            base.AddPlatformSpecificMethods(builder);
            builder.WithUseEmbeddedWebView(true);
        }
    }
}
