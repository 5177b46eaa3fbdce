/*
 * Sends SOAP requests to the server's page and codeunit web services and maps failures to the
 * app's exception types. The constructor fixes the base URL, the tenant query and the credential.
 * CallWebServiceReader picks the endpoint and SOAP action, and CallSoapReader sends the request
 * through the platform HttpCaller. Every failure passes through ConvertWebException, which
 * classifies it by connection status, HTTP status code and, for other server errors, the response
 * body. The only mutable state is an AuthResend suffix learned from a redirected response; it is
 * carried into later requests on this instance until a failure without such a redirect clears it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AldeLin.Login;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
using AldeLin.Resources.Strings;
using AldeLin.WebService.Parser;
using System.Text;
using System.Text.RegularExpressions;

namespace AldeLin.WebService.Caller
{
    public class AldeLinServiceCaller
    {
        /// <summary>
        /// Timeout constant in seconds; requests in this class use par.Timeout instead of this
        /// constant.
        /// </summary>
        public const int TIME_OUT_SEC = 120;

        private string _WebServiceURL;
        private NTLMCredential _Credential;
        private LoginConfiguration _LoginConfig;
        /// <summary>
        /// Suffix starting at "&amp;AuthResend", copied from a redirected response URI. It is
        /// appended after the tenant query on each request and reset to empty when a call fails
        /// without such a redirect.
        /// </summary>
        private string _AuthResend = string.Empty;
        /// <summary>
        /// Either empty or "?Tenant=&lt;escaped tenant&gt;"; it opens the query string, so
        /// _AuthResend, which begins with '&amp;', must come after it.
        /// </summary>
        private string _Tenant = string.Empty;

        public AldeLinServiceCaller(LoginConfiguration loginConfig)
        {
            _WebServiceURL = string.Format("{0}{1}/{2}/WS/{3}/",
                loginConfig.SSL ? "https://" : "http://",
                Uri.EscapeUriString(loginConfig.Server),
                Uri.EscapeUriString(loginConfig.Instance),
                Uri.EscapeDataString(loginConfig.Company));

            if (!string.IsNullOrEmpty(loginConfig.Tenant))
            {
                _Tenant = string.Format("?Tenant={0}", Uri.EscapeDataString(loginConfig.Tenant));
            }

            _Credential = new NTLMCredential(loginConfig.Username, loginConfig.Password, loginConfig.Domain);
            _LoginConfig = loginConfig;
        }

        /// <summary>
        /// Page URL with the tenant query but without the AuthResend suffix, for example
        /// ".../WS/My%20Co/Page/Customer?Tenant=t".
        /// </summary>
        public string GetWebServiceURL(string pageName)
        {
            return _WebServiceURL + "Page/" + pageName + _Tenant;
        }

        public string CallWebService(ServiceCallerParam par, string o365Token)
        {
            string str;

            using (StreamReader sr = CallWebServiceReader(par, o365Token))
            {
                str = sr.ReadToEnd();
            }
            
            return str;
        }

        public StreamReader CallWebServiceReader(ServiceCallerParam par, string o365Token)
        {
            string uri;
            string action;

            // An empty function name means a page ReadMultiple call, whose action uses the page
            // name lower-cased with the invariant culture while the URL keeps it as given.
            // Otherwise PageName names a codeunit and FunctionName its operation, both kept as
            // given.
            if (string.IsNullOrEmpty(par.FunctionName))
            {
                string pageName = par.PageName.ToLower(CultureInfo.InvariantCulture);
                uri = _WebServiceURL + "Page/" + par.PageName;
                action = string.Format("urn:microsoft-dynamics-schemas/page/{0}:ReadMultiple", pageName);
            }
            else
            {
                uri = _WebServiceURL + "Codeunit/" + par.PageName;
                action = string.Format("urn:microsoft-dynamics-schemas/codeunit/{0}:{1}", par.PageName, par.FunctionName);
            }

            try
            {
                return CallSoapReader(par, o365Token, uri, action);
            }
            catch (Exception ex)
            {
                // The WebException may be the raised exception itself or the direct inner
                // exception of one built by the conversion in CallSoapReader; deeper nesting is
                // not searched.
                WebException webEx = null;
                
                if (ex is WebException)
                {
                    webEx = ex as WebException;
                }
                else if(ex.InnerException != null && ex.InnerException is WebException)
                {
                    webEx = ex.InnerException as WebException;
                }

                if (webEx != null && webEx.Response != null)
                {
                    Uri currentUri = null;
                    try
                    {
                        // Some response implementations throw NotImplementedException for
                        // ResponseUri; that case is treated as having no redirect.
                        currentUri = webEx.Response.ResponseUri;
                    }
                    catch(NotImplementedException) {}

                    string originalString = null;
                    
                    if (currentUri != null)
                    {
                        try
                        {
                            // Only a response URI under the same endpoint that differs from the
                            // URL actually sent counts as a redirect, so an unchanged URI is never
                            // taken as new AuthResend data.
                            if (currentUri.OriginalString.StartsWith(uri) &&
                                currentUri.OriginalString != uri + _Tenant + _AuthResend)
                            {
                                originalString = currentUri.OriginalString;
                            }
                        }
                        catch(InvalidOperationException ex2)
                        {
                           Trace.LogError(ex2);
                        }
                    }

                    // Example: response URI ".../Page/Customer?Tenant=t&AuthResend=abc" stores
                    // "&AuthResend=abc" and retries once. The retry is outside this try, so a
                    // second failure propagates already converted and _AuthResend keeps the new
                    // value.
                    if (!string.IsNullOrEmpty(originalString) && (originalString.LastIndexOf("&AuthResend") > -1))
                    {
                        _AuthResend = originalString.Substring(originalString.LastIndexOf("&AuthResend"));
                        return CallSoapReader(par, o365Token, uri, action);
                    }
                }
                // A failure without a usable AuthResend redirect clears the suffix and rethrows
                // the caught exception unchanged, so the next request starts from the plain URL.
                _AuthResend = string.Empty;
                throw;
            }
        }

        /// <summary>
        /// Call Webservice with SOAP method
        /// </summary>
        /// <param name="par"></param>
        /// <param name="o365Token"></param>
        /// <param name="url"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        private StreamReader CallSoapReader(ServiceCallerParam par, string o365Token,string url, string action)
        {
            // The URL is built in the order endpoint, tenant query, AuthResend suffix, for example
            // "...Page/Customer?Tenant=t&AuthResend=abc".
            string newUrl = url + _Tenant + _AuthResend;

            StreamReader sr;

            try
            {
                sr = MNPlatform.Inst.HttpCaller.CallSoapReader(newUrl, action, par.Envelope, _Credential, 
                    par.Timeout, o365Token, par.ServerCallType);
            }
            catch (Exception ex)
            {
                // The converter either returns an exception, which is thrown here, or throws
                // itself for RequestTimeoutException and non-web exceptions.
                throw ConvertWebException(ex, _LoginConfig.IsO365Auth);
            }

            return sr;
        }

        /// <summary>
        /// Always passes convertMessage true, so response bodies are matched against the company,
        /// authentication, not-found and modified patterns.
        /// </summary>
        public static Exception ConvertWebException(Exception exception, bool isO365Auth)
        {
            return ConvertWebException(exception, true, isO365Auth);
        }
        
        /// <summary>
        /// Converts a web exception to the matching AldeLin exception. Any other exception
        /// is thrown again with the message of its inner exception, if it has one.
        /// </summary>
        private static Exception ConvertWebException(Exception exception, bool convertMessage, bool isO365Auth)
        {
            if (exception is WebException)
            {
                WebException webException = (WebException) exception;

                // DNS and connect failures are reported as timeouts, the same type as a timeout
                // from a reachable server.
                if (webException.Status == WebExceptionStatus.NameResolutionFailure ||
                    webException.Status == WebExceptionStatus.ConnectFailure)
                {
                    return new RequestTimeoutException(webException);
                }
                else if (webException.Response == null)
                {
                    if (MNPlatform.Inst.IsNetworkAvailable())
                    {
                        return new RequestTimeoutException(webException);
                    }
                    else
                    {
                        return new WebException(Strings.NO_CONNECTION_TEXT, webException);
                    }
                }
                else
                {
                    // Web exception has a response, so the request reached the server.
                    HttpStatusCode statusCode=((webException.Response is IHttpWebResponse)? ((IHttpWebResponse)webException.Response).StatusCode : ((HttpWebResponse)webException.Response).StatusCode) ;
                    switch (statusCode)
                    {
                        // 400, 404 and 503 map to InvalidServerOrInstanceException, with
                        // IsBadRequest set only for 400.
                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.NotFound:
                        case HttpStatusCode.ServiceUnavailable:
                            return new InvalidServerOrInstanceException(webException) {
                                                                                          IsBadRequest = ((int)statusCode==(int)HttpStatusCode.BadRequest)?true:false };
                        // For 401, O365 logins get O365AuthenticationFailedException without the
                        // web exception attached; other logins get InvalidCredentialsException
                        // wrapping it.
                        case HttpStatusCode.Unauthorized:
                            if (isO365Auth)
                            {
                                return new O365AuthenticationFailedException();
                            }
                            else
                            {
                                return new InvalidCredentialsException(webException);
                            }
                        case HttpStatusCode.GatewayTimeout:
                            return new RequestTimeoutException(webException);
                        default:
                            // Other 4xx codes, such as 403 or 405, become a plain Exception
                            // carrying the status description. Anything else, such as 500 or a
                            // code below 400, is classified by reading the response body.
                            if (((int)statusCode >= 400) && ((int)statusCode < 500))
                            {
                                if (webException.Response is IHttpWebResponse)
                                    return new Exception(((IHttpWebResponse)webException.Response).StatusDescription, webException);
                                else
                                    return new Exception(((HttpWebResponse)webException.Response).StatusDescription, webException);
                            }
                            else
                                return ConvertWebExceptionByResponseString(webException, convertMessage, isO365Auth);
                    }
                }
            }
            else if (exception is RequestTimeoutException)
            {
                // A timeout exception passes through as is, by being thrown rather than returned.
                throw exception;
            }
            else
            {
                // Worked case: an exception with message "A" and inner message "B" becomes a new
                // Exception "B"; with a null or empty inner message it keeps "A". The original is
                // not attached as inner exception.
                string message = exception.Message;

                if (exception.InnerException != null && !string.IsNullOrEmpty(exception.InnerException.Message))
                {
                    message = exception.InnerException.Message;
                }

                throw new Exception(message);
            }
        }

        /// <summary>
        /// WebException has a response, so convert it to AldeLin exception by analyzing
        /// resulting stream
        /// </summary>
        private static Exception ConvertWebExceptionByResponseString(WebException webException, bool convertMessage, bool isO365Auth)
        {
            string responseStreamString;
            // The body is read fully as UTF-8 and logged before classification; the response
            // stream is disposed here.
            using (Stream responseStream = webException.Response.GetResponseStream())
            {
                var reader = new StreamReader(responseStream, Encoding.UTF8);
                responseStreamString = reader.ReadToEnd();
            }
            Trace.LogError("ResponseErrorString: " + responseStreamString);

            // For an empty body, O365 logins whose NAV-Error header contains "SAML" get a thrown
            // authentication failure; otherwise the original WebException is returned unconverted.
            if (string.IsNullOrEmpty(responseStreamString))
            {
                if (isO365Auth)
                {
                    string navErrorHeader = webException.Response.Headers["NAV-Error"];
                    if (navErrorHeader != null )
                    {
                        if (navErrorHeader.Contains("SAML"))
                        {
                            throw new O365AuthenticationFailedException();
                        }
                    }
                }
                return webException;
            }
            else
            {
                if (convertMessage)
                {
                    // A fault that mentions the AldeLinFunctions codeunit means the codeunit is
                    // not available in the selected company.
                    if (responseStreamString.Contains(ERROR_ALDELIN_FUNCTION))
                    {
                        return new InvalidCompanyException(new AldeLinException(FaultParser.Parse(responseStreamString), webException));
                    }
                    else if (isO365Auth && responseStreamString.Contains(ERROR_MESSAGE_HTTP_401_AUTHENTICATION_ERROR))
                    {
                        throw new O365AuthenticationFailedException();
                    }
                }

                try
                {
                    // FaultParser supplies the message that the pattern checks below run against;
                    // each match builds a fresh AldeLinException from a second parse of the same
                    // body.
                    AldeLinException mnNAVEx = new AldeLinException(FaultParser.Parse(responseStreamString), webException);

                    if (convertMessage)
                    {
                        // Patterns are per-login settings used as regular expressions, with the
                        // shown defaults. For example, the default "does not exist." matches "Item
                        // 1000 does not exist.", giving CardNotFoundException. Not-found is tested
                        // before modified.
                        if (CheckExceptionMessage(
                            SessionManager.Instance.SettingsByLogin.LoadSetting("UpMessagePartDoesNotExists", "does not exist."), mnNAVEx.Message))
                        {
                            return new CardNotFoundException(new AldeLinException(FaultParser.Parse(responseStreamString), webException));
                        }
                        else if(CheckExceptionMessage(
                            SessionManager.Instance.SettingsByLogin.LoadSetting("UpMessagePartOtherUser", ERROR_MESSAGE_PART_OTHER_USER_HAS_MODIFIED), mnNAVEx.Message))
                        {
                            return new CardModifiedException(new AldeLinException(FaultParser.Parse(responseStreamString), webException));
                        }
                    }

                    return mnNAVEx;
                }
                catch (HtmlException)
                {
                    // An HtmlException raised while parsing or matching propagates unchanged. The
                    // bare catch below turns any other failure, such as an unparsable body or an
                    // invalid stored pattern, into an AldeLinException with the web exception's
                    // message.
                    throw;
                }
                catch // fail to convert webexption.response to xelement -> maybe connection is normal, but service is paused
                {
                    return new AldeLinException(webException.Message, webException);
                }
            }
        }
        private const string ERROR_ALDELIN_FUNCTION = "AldeLinFunctions";
        private const string ERROR_MESSAGE_PART_OTHER_USER_HAS_MODIFIED = "Other user has modified";
        private const string ERROR_MESSAGE_HTTP_401_AUTHENTICATION_ERROR = "HTTP_401_AUTHENTICATION_ERROR";

        /// <summary>
        /// True only for a non-empty match anywhere in message, because Groups[0] is the whole
        /// match; a pattern that matches only the empty string gives false. The regex is built on
        /// each call and is case-sensitive.
        /// </summary>
        private static bool CheckExceptionMessage(string regex, string message)
        {
            Regex r = new Regex(regex);
            Match m = r.Match(message);

            return m.Groups.Count > 0 && m.Groups[0].Length > 0;
        }

        private static bool IsDisconnectedExceptionReal(Exception ex)
        {
            return ex is WebException || ex is RequestTimeoutException || ex is InvalidLicenseException;
        }

        /// <summary>
        /// Check if the exception is caused by connection failure
        /// </summary>
        public static bool IsDisconnectedException(Exception ex)
        {
            // if this exception is disconnected exception, simply return true
            if (IsDisconnectedExceptionReal(ex))
                return true;

            Exception exReal = ex;

            // To capture the validate connection exception, the error must be caught first
            // so that ConfigLoadedException and web exception can be thrown out.
            // So here it removes the OuterException
            if (ex is LoginException)
            {
                // A LoginException with a null inner exception recurses with null, which matches
                // no type and returns false.
                exReal = ex.InnerException;
                if (IsDisconnectedException(exReal))
                    return true;
            }

            // Covers a ConfigLoadedException given directly or found inside a LoginException; its
            // inner exception is tested recursively, so several levels of wrapping are unwrapped.
            if (exReal is ConfigLoadedException && exReal.InnerException != null && IsDisconnectedException(exReal.InnerException))
                return true;

            // unknown exception
            return false;
        }

        /// <summary>
        /// Resets the platform's license and SOAP callers; it does not clear this instance's URL or
        /// AuthResend state.
        /// </summary>
        public void Destroy()
        {
            MNPlatform.Inst.HttpCaller.ResetLicenseCaller();
            MNPlatform.Inst.HttpCaller.ResetSoapCaller();
        }
    }
}
