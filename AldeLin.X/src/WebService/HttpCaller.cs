/*
 * Turns each HttpCallParams into an HttpRequestMessage, sends it synchronously on a shared
 * HttpClient and returns the fully buffered body as a UTF-8 StreamReader. Licence and plain calls
 * share one client without credentials. SOAP calls use a second client whose handler holds the
 * current network credential and is rebuilt when that credential changes. Both clients are created
 * lazily under one lock and dropped by the Reset methods. A timeout or transport failure also
 * leaves as a WebException, but one with no response.
 */
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AldeLin.Platform.WebService
{
    /// <summary>
    /// Sends the SOAP, OData, licence and plain calls over HttpClient. A failing HTTP status comes
    /// back as a WebException whose response is an MNHttpWebResponse, so the core's
    /// ConvertWebException maps it (401 to the credentials error and so on) as it does for the
    /// WinCE HttpWebRequest.
    /// </summary>
    public class HttpCaller : IHttpCaller
    {
        private readonly Func<HttpClientHandler> _CreateHandler;
        /// <summary>
        /// Guards the three client fields below, so Get and Reset may run from several threads at
        /// once.
        /// </summary>
        private readonly object _Lock = new object();

        private HttpClient _SoapClient;
        /// <summary>
        /// The credential the SOAP client was built with; another credential builds a new client.
        /// </summary>
        private NetworkCredential _SoapCredential;
        private HttpClient _LicenseClient;

        /// <summary>
        /// createHandler builds the platform's handler (for example a TLS-customised one); null
        /// means a plain HttpClientHandler.
        /// </summary>
        public HttpCaller(Func<HttpClientHandler> createHandler)
        {
            // Called once for every client built, so each HttpClient owns a fresh handler.
            _CreateHandler = createHandler ?? (() => new HttpClientHandler());
        }

        public string CallLicenseServer(HttpCallParams httpCallParams, ServerCallType callType, bool isConnectionReuseDisabled)
        {
            // Disposing the reader after ReadToEnd leaves nothing open, since the body is already
            // in memory.
            using (StreamReader reader = Call(GetLicenseClient(), httpCallParams, null, isConnectionReuseDisabled))
            {
                return reader.ReadToEnd();
            }
        }

        public StreamReader CallSoapReader(HttpCallParams httpCallParams, NTLMCredential credential, bool isO365Auth, string o365Token, ServerCallType callType, bool isConnectionReuseDisabled)
        {
            // With O365 the token (already "Bearer ...") is the only authentication; otherwise
            // the handler answers the server's Basic or NTLM challenge with the credential.
            NetworkCredential networkCredential = (isO365Auth || credential == null) ? null : new NetworkCredential(credential.UserName, credential.Password, credential.Domain);
            // Only with O365 does the bearer token go out as the Authorization header. Otherwise
            // the handler's credential answers the server.
            return Call(GetSoapClient(networkCredential), httpCallParams, isO365Auth ? o365Token : null, isConnectionReuseDisabled);
        }

        public StreamReader CallParamsReaderSimple(HttpCallParams httpCallParams)
        {
            return Call(GetLicenseClient(), httpCallParams, null, false);
        }

        public void ResetLicenseCaller()
        {
            lock (_Lock)
            {
                _LicenseClient?.Dispose();
                _LicenseClient = null;
            }
        }

        public void ResetSoapCaller()
        {
            lock (_Lock)
            {
                _SoapClient?.Dispose();
                _SoapClient = null;
                _SoapCredential = null;
            }
        }

        private HttpClient GetLicenseClient()
        {
            lock (_Lock)
            {
                if (_LicenseClient == null)
                {
                    _LicenseClient = CreateClient(null);
                }
                return _LicenseClient;
            }
        }

        private HttpClient GetSoapClient(NetworkCredential credential)
        {
            lock (_Lock)
            {
                // A null credential (O365 or none) counts as a credential of its own. Switching
                // between O365 and a named user therefore also builds a new client.
                if (_SoapClient == null || !IsSameCredential(_SoapCredential, credential))
                {
                    // The client replaced is not disposed: a call of the other credential (the connection
                    // monitor's, an unlock's) may still be running on it.
                    _SoapClient = CreateClient(credential);
                    _SoapCredential = credential;
                }
                return _SoapClient;
            }
        }

        private static bool IsSameCredential(NetworkCredential a, NetworkCredential b)
        {
            if (a == null || b == null)
            {
                // True only when both are null.
                return a == b;
            }
            // Ordinal comparison of all three strings, so a changed password alone builds a new
            // client.
            return a.UserName == b.UserName && a.Password == b.Password && a.Domain == b.Domain;
        }

        private HttpClient CreateClient(NetworkCredential credential)
        {
            HttpClientHandler handler = _CreateHandler();
            if (credential != null)
            {
                handler.Credentials = credential;
                // PreAuthenticate lets the handler send the credential up front on later requests
                // instead of waiting for each challenge.
                handler.PreAuthenticate = true;
            }
            // Each call sets its own timeout through a cancellation token.
            return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        }

        /// <summary>
        /// Always either throws or returns a reader over an in-memory copy of the body. Request and
        /// response are disposed before it returns, so the reader does not depend on the
        /// connection.
        /// </summary>
        private static StreamReader Call(HttpClient client, HttpCallParams httpCallParams, string authorization, bool isConnectionReuseDisabled)
        {
            // httpCallParams.Timeout is in seconds. Because the client's own timeout is infinite,
            // this token is the only deadline.
            using (HttpRequestMessage request = CreateRequest(httpCallParams, authorization, isConnectionReuseDisabled))
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(httpCallParams.Timeout)))
            {
                HttpResponseMessage response;
                try
                {
                    // Run on the pool so a caller on a UI thread cannot deadlock on the await.
                    response = Task.Run(() => client.SendAsync(request, HttpCompletionOption.ResponseContentRead, timeout.Token)).GetAwaiter().GetResult();
                }
                catch (OperationCanceledException exc)
                {
                    // HttpClient reports a cancelled token as TaskCanceledException, an
                    // OperationCanceledException, so any deadline hit becomes
                    // WebExceptionStatus.Timeout with no response.
                    throw new WebException("The operation has timed out.", exc, WebExceptionStatus.Timeout, null);
                }
                catch (HttpRequestException exc)
                {
                    // DNS, connect and TLS failures keep their HttpRequestException as inner
                    // exception and get the nearest WebExceptionStatus from GetStatus.
                    throw new WebException(exc.Message, exc, GetStatus(exc), null);
                }

                using (response)
                {
                    // The body is copied before the status check so that an error response can
                    // still carry its text inside MNHttpWebResponse.
                    var content = new MemoryStream(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                    if (!response.IsSuccessStatusCode)
                    {
                        // Response and content headers are merged, and each multi-valued header is
                        // joined by commas. For example, Cache-Control values no-cache and
                        // no-store become "no-cache,no-store".
                        var headers = response.Headers.Concat(response.Content.Headers)
                            .Select(h => new KeyValuePair<string, string>(h.Key, string.Join(",", h.Value)))
                            .ToList();
                        // For a 401 with reason Unauthorized the message reads "The remote server
                        // returned an error: (401) Unauthorized."
                        throw new WebException(string.Format("The remote server returned an error: ({0}) {1}.", (int)response.StatusCode, response.ReasonPhrase),
                            null, WebExceptionStatus.ProtocolError, new MNHttpWebResponse(response.StatusCode, content, headers, response.ReasonPhrase));
                    }

                    // Only successful responses reach this check. An empty body passes only when
                    // the call params allow it.
                    if (content.Length == 0 && !httpCallParams.IsResponseCanBeEmpty)
                    {
                        throw new Exception("The server returned an empty response.");
                    }

                    return new StreamReader(content, Encoding.UTF8);
                }
            }
        }

        private static HttpRequestMessage CreateRequest(HttpCallParams httpCallParams, string authorization, bool isConnectionReuseDisabled)
        {
            var request = new HttpRequestMessage(new HttpMethod(httpCallParams.MethodThext), httpCallParams.Url);

            if (httpCallParams.ContentParams != null)
            {
                // Form parameters win: when both ContentParams and ContentText are set, the text
                // is ignored.
                request.Content = new FormUrlEncodedContent(httpCallParams.ContentParams);
            }
            else if (httpCallParams.ContentText != null)
            {
                // The text is sent as UTF-8 bytes with no Content-Type unless HeaderParams
                // supplies one.
                request.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(httpCallParams.ContentText));
            }

            if (httpCallParams.HeaderParams != null)
            {
                foreach (var header in httpCallParams.HeaderParams)
                {
                    // Content headers belong to the body; a request without a body drops them.
                    if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (request.Content != null)
                        {
                            // Removing first lets the caller's value replace one the content
                            // already has, such as the form content's Content-Type, instead of
                            // adding a second value.
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    else
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }

            if (authorization != null)
            {
                // This is added after the caller's headers, so it sits beside any Authorization
                // value HeaderParams already put on the request.
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            }

            if (isConnectionReuseDisabled)
            {
                // Sends Connection: close, so the connection is dropped after this response.
                request.Headers.ConnectionClose = true;
            }

            return request;
        }

        private static WebExceptionStatus GetStatus(HttpRequestException exc)
        {
            // Every HttpRequestError kind not listed, for example a response that ended early, is
            // reported as ReceiveFailure.
            switch (exc.HttpRequestError)
            {
                case HttpRequestError.NameResolutionError:
                    return WebExceptionStatus.NameResolutionFailure;
                case HttpRequestError.ConnectionError:
                    return WebExceptionStatus.ConnectFailure;
                case HttpRequestError.SecureConnectionError:
                    return WebExceptionStatus.SecureChannelFailure;
                default:
                    return WebExceptionStatus.ReceiveFailure;
            }
        }
    }
}
