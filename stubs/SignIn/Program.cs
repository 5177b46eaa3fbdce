// Stand-in for the Microsoft sign-in service (login.microsoftonline.com): the OAuth 2.0 endpoints MSAL calls for an
// interactive sign-in of a public client, on 127.0.0.1:<port>. There is no sign-in page and no password: the
// authorize request signs in the account its login_hint names (the account the login configuration names) and
// redirects with a code; the token request checks the code, the client, the redirect URI and the PKCE verifier and
// answers an access token for the requested resource (a JWT naming the account, which the ERP stand-in accepts as
// Bearer), an ID token and the client info.
// Start: dotnet run --project stubs/SignIn -- <port>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SignIn
{
    /// <summary>
    /// Answers one request at a time, choosing the endpoint by how the path ends and taking the
    /// path's first segment as the tenant; Authorize keeps each code in memory until Token removes
    /// it, so a code serves one token request and none outlive the process, and any exception
    /// becomes a 400 invalid_request answer.
    /// </summary>
    public static class Program
    {
        private class Grant
        {
            public string ClientId, RedirectUri, Challenge, Scope, Account, Tenant;
        }

        private static readonly ConcurrentDictionary<string, Grant> _Codes = new ConcurrentDictionary<string, Grant>();

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args.Length > 0 ? args[0] : "8091"));
            listener.Start();
            Console.WriteLine("Sign-in service on {0}", string.Join(" ", listener.Prefixes));
            while (true)
            {
                var context = listener.GetContext();
                int status;
                try
                {
                    status = Answer(context);
                }
                catch (Exception ex)
                {
                    status = 400;
                    Write(context.Response, 400, new Dictionary<string, object> { { "error", "invalid_request" }, { "error_description", ex.Message } });
                }
                Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, status);
                context.Response.Close();
            }
        }

        private static int Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var segments = request.Url.AbsolutePath.Trim('/').Split('/');
            if (request.Url.AbsolutePath.EndsWith("/discovery/instance"))
            {
                // instance discovery: this host is its own (and only) cloud
                string host = new Uri(request.QueryString["authorization_endpoint"]).Host;
                return Write(context.Response, 200, new Dictionary<string, object>
                {
                    { "tenant_discovery_endpoint", string.Format("https://{0}/{1}/v2.0/.well-known/openid-configuration", host, segments[0]) },
                    { "api-version", "1.1" },
                    { "metadata", new[] { new Dictionary<string, object> { { "preferred_network", host }, { "preferred_cache", host }, { "aliases", new[] { host } } } } }
                });
            }
            if (request.Url.AbsolutePath.EndsWith("/oauth2/v2.0/authorize"))
                return Authorize(context.Response, segments[0], request.QueryString);
            if (request.Url.AbsolutePath.EndsWith("/oauth2/v2.0/token") && request.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(request.InputStream))
                    return Token(context.Response, segments[0], System.Web.HttpUtility.ParseQueryString(reader.ReadToEnd()));
            }
            return Write(context.Response, 404, new Dictionary<string, object> { { "error", "not_found" } });
        }

        private static int Authorize(HttpListenerResponse response, string tenant, System.Collections.Specialized.NameValueCollection query)
        {
            string redirect = query["redirect_uri"];
            string account = query["login_hint"];
            string answer;
            if (string.IsNullOrEmpty(account))
            {
                answer = "error=login_required&error_description=" + Uri.EscapeDataString("No account was given to sign in.");
            }
            else
            {
                string code = Base64Url(RandomNumberGenerator.GetBytes(24));
                _Codes[code] = new Grant { ClientId = query["client_id"], RedirectUri = redirect, Challenge = query["code_challenge"], Scope = query["scope"], Account = account, Tenant = tenant };
                answer = "code=" + code;
            }
            response.StatusCode = 302;
            response.RedirectLocation = redirect + (redirect.Contains("?") ? "&" : "?") + answer + "&state=" + Uri.EscapeDataString(query["state"] ?? string.Empty);
            return 302;
        }

        private static int Token(HttpListenerResponse response, string tenant, System.Collections.Specialized.NameValueCollection form)
        {
            Grant grant;
            // The grant_type and code checks run before TryRemove, but once a code is found it is
            // removed even if a later check fails; the verifier is checked as S256 (base64url of
            // its SHA-256 against the stored challenge), and code_challenge_method is never read.
            if (form["grant_type"] != "authorization_code" || form["code"] == null || !_Codes.TryRemove(form["code"], out grant)
                || grant.ClientId != form["client_id"] || grant.RedirectUri != form["redirect_uri"]
                || grant.Challenge != Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"] ?? string.Empty))))
            {
                return Write(response, 400, new Dictionary<string, object> { { "error", "invalid_grant" }, { "error_description", "The code is not valid for this client." } });
            }

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Each id is the MD5 of the lower-cased name read as a Guid, so an account or tenant
            // gets the same oid or tid on every run, whatever the case of its letters.
            string oid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(grant.Account.ToLowerInvariant()))).ToString();
            string tid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(grant.Tenant.ToLowerInvariant()))).ToString();
            // the resource of the first scope that names one (MSAL adds openid, profile and offline_access)
            string resourceScope = grant.Scope.Split(' ').FirstOrDefault(s => s.EndsWith("/.default")) ?? grant.Scope;
            string audience = resourceScope.EndsWith("/.default") ? resourceScope.Substring(0, resourceScope.Length - "/.default".Length) : resourceScope;
            var common = new Dictionary<string, object>
            {
                { "iss", string.Format("https://login.microsoftonline.com/{0}/v2.0", tid) }, { "iat", now }, { "nbf", now }, { "exp", now + 3600 },
                { "oid", oid }, { "sub", oid }, { "tid", tid }, { "preferred_username", grant.Account }, { "name", grant.Account }, { "ver", "2.0" }
            };
            var access = new Dictionary<string, object>(common) { { "aud", audience }, { "scp", "user_impersonation" }, { "upn", grant.Account } };
            var id = new Dictionary<string, object>(common) { { "aud", grant.ClientId } };
            return Write(response, 200, new Dictionary<string, object>
            {
                { "token_type", "Bearer" },
                { "scope", resourceScope },
                { "expires_in", 3600 },
                { "ext_expires_in", 3600 },
                { "access_token", Jwt(access) },
                { "refresh_token", Base64Url(RandomNumberGenerator.GetBytes(32)) },
                { "id_token", Jwt(id) },
                { "client_info", Base64Url(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { { "uid", oid }, { "utid", tid } })) }
            });
        }

        /// <summary>An unsigned JWT (the stand-in holds no signing key).</summary>
        private static string Jwt(Dictionary<string, object> claims)
        {
            return Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"none\",\"typ\":\"JWT\"}")) + "." + Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims)) + ".";
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static int Write(HttpListenerResponse response, int status, object json)
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(json);
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            return status;
        }
    }
}
