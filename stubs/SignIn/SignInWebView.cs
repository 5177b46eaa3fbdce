// Stand-in for the device's sign-in web view (MSAL's embedded browser) and for the network route to the sign-in
// service: the setting ALDELIN_O365_SIGNIN (environment variable, e.g. http://127.0.0.1:8091) names the sign-in
// stand-in on this machine. MSAL's requests to the sign-in host go there (MSAL's HTTP client factory), and the web
// view loads the authorize page there and hands MSAL the redirect it answers (MSAL's custom web UI).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;

namespace SignIn
{
    public class SignInWebView : ICustomWebUi, IMsalHttpClientFactory
    {
        public const string Setting = "ALDELIN_O365_SIGNIN";

        private readonly HttpClient _Client;

        /// <summary>The web view of the sign-in stand-in the setting names, or null without the setting.</summary>
        public static SignInWebView FromSetting()
        {
            string address = Environment.GetEnvironmentVariable(Setting);
            return string.IsNullOrEmpty(address) ? null : new SignInWebView(new Uri(address));
        }

        private SignInWebView(Uri service)
        {
            _Client = new HttpClient(new Route(service) { InnerHandler = new HttpClientHandler { AllowAutoRedirect = false } });
        }

        HttpClient IMsalHttpClientFactory.GetHttpClient()
        {
            return _Client;
        }

        async Task<Uri> ICustomWebUi.AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            // the page signs the hinted account in and redirects to the app's redirect URI, which the web view hands back
            using (var response = await _Client.GetAsync(authorizationUri, cancellationToken).ConfigureAwait(false))
            {
                if (response.Headers.Location == null)
                    throw new InvalidOperationException("The sign-in page did not redirect: " + (int)response.StatusCode);
                return response.Headers.Location;
            }
        }

        /// <summary>Sends each request to the sign-in stand-in, keeping its path and query.</summary>
        private class Route : DelegatingHandler
        {
            private readonly Uri _Service;

            public Route(Uri service)
            {
                _Service = service;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.RequestUri = new Uri(_Service, request.RequestUri.PathAndQuery);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
