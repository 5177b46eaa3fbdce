/*
 * Sends SOAP requests through the platform HTTP caller with NTLM credentials built from the login
 * configuration, and retries once when a failed response ends on a URL carrying an "&AuthResend"
 * suffix. CallWebService reads the whole body from CallWebServiceReader, which calls
 * CallSoapReader and, on a web failure, inspects the response URI. The suffix it finds is kept in
 * _AuthResend, instance state that CallSoapReader appends to UrlOri before every call. Errors from
 * the HTTP layer pass through the convertWebException delegate supplied by the caller.
 * IsDisconnectedException classifies exceptions, and Destroy resets the platform's license and
 * SOAP callers.
 */
using System;
using System.IO;
using System.Net;
using AldeLin.Login;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
namespace AldeLin.WebService.Caller
{
    public class AldeLinServiceCaller
    {
        /// <summary>
        /// Request timeout in seconds; HttpCallParams defaults its Timeout to the same value.
        /// </summary>
        public const int TIME_OUT_SEC = 120;

        /// <summary>
        /// Suffix from the last "&amp;AuthResend" of a response URL. It is empty until a retry is
        /// needed and cleared when a call fails without one, so it carries over to later calls on
        /// this instance.
        /// </summary>
        string _AuthResend = string.Empty;
        private NTLMCredential _Credential;
        protected LoginConfiguration _LoginConfig; 
        static bool _ThrowException;

        public AldeLinServiceCaller(LoginConfiguration loginConfig)
        {
            _Credential = new NTLMCredential(loginConfig.Username, loginConfig.Password, loginConfig.Domain);
            _LoginConfig = loginConfig;
        }
        

        public string CallWebService(ServiceCallerParam par, bool isO365Auth, string o365Token, Func<Exception, bool, bool, Exception> convertWebException, bool isTracingNeeded)
        {
            // The reader is disposed once the body has been read into a string; failures come from
            // CallWebServiceReader unchanged.
            using (StreamReader sr = CallWebServiceReader(par, isO365Auth, o365Token, convertWebException))
            {
                return sr.ReadToEnd();
            }
        }
        /// <summary>
        /// Returns an open reader that the caller must dispose. Exceptions from CallSoapReader have
        /// already been through convertWebException, so the WebException is looked for both as the
        /// exception itself and as its InnerException.
        /// </summary>
        public StreamReader CallWebServiceReader(ServiceCallerParam par, bool isO365Auth, string o365Token, Func<Exception, bool, bool, Exception> convertWebException)
        {
            try
            {
                return CallSoapReader(par, isO365Auth, o365Token, convertWebException);
            }
            catch (Exception exc)
            {
                WebException webExc = null;
                if (exc is WebException)
                {
                    webExc = exc as WebException;
                }
                else if (exc.InnerException != null && exc.InnerException is WebException)
                {
                    webExc = exc.InnerException as WebException;
                }

                if (webExc != null && webExc.Response != null)
                {
                    Uri respUri = null;
                    try
                    {
                        // Some responses throw NotImplementedException here; the URI then stays
                        // null and no retry happens.
                        respUri = webExc.Response.ResponseUri;
                    }
                    catch (NotImplementedException) { }

                    String respTxt = null;
                    if (respUri != null)
                    {
                        try
                        {
                            // A retry is considered only for a URL under the tenant-less base that
                            // differs from the URL just sent. A response that returns to exactly
                            // UrlOri plus the current suffix falls through to the rethrow.
                            if (respUri.OriginalString.StartsWith(par.HttpParams.UrlOriWithoutTenant)
                                && respUri.OriginalString != par.HttpParams.UrlOri + _AuthResend)
                            {
                                respTxt = respUri.OriginalString;
                            }
                        }
                        catch (InvalidOperationException invalidEx)
                        {
                            // respTxt stays null, so the original exception is rethrown below.
                            Trace.LogError(invalidEx);
                        }
                    }

                    if (!String.IsNullOrEmpty(respTxt))
                    {
                        // Everything from the last "&AuthResend" to the end is kept; a URI ending
                        // "?a=1&AuthResend=abc" gives "&AuthResend=abc".
                        int index = respTxt.LastIndexOf("&AuthResend");
                        if (index > -1)
                        {
                            _AuthResend = respTxt.Substring(index);

                            // This single retry runs outside the try, so if it fails, its
                            // exception reaches the caller directly and _AuthResend keeps the new
                            // suffix.
                            return CallSoapReader(par, isO365Auth, o365Token, convertWebException);
                        }
                    }
                }

                // Any failure that leads to no retry clears the suffix, so the next call uses
                // plain UrlOri.
                _AuthResend = string.Empty;

                throw;
            }
        }

        private StreamReader CallSoapReader(ServiceCallerParam par, bool isO365Auth, string o365Token, Func<Exception, bool, bool, Exception> convertWebException)
        {
            try
            {
                // When this static flag is set, every call fails with a WebException before the
                // server is contacted.
                if (_ThrowException)
                {
                    throw new WebException();
                }

                // Url is rebuilt from UrlOri each time, so suffixes never pile up; par.HttpParams
                // must already be set.
                par.HttpParams.Url = par.HttpParams.UrlOri + _AuthResend;

                return MNPlatform.Inst.HttpCaller.CallSoapReader(
                    par.HttpParams,
                    _Credential,
                    isO365Auth,
                    o365Token,
                    par.ServerCallType,
                    _LoginConfig.IsConnectionReuseDisabled);
            }
            catch (AggregateException aggregateExc)
            {
                // An AggregateException is converted through its first inner exception; one with
                // no inner exception is rethrown as is.
                if (aggregateExc.InnerException != null)
                {
                    throw convertWebException(aggregateExc.InnerException, _LoginConfig.IsO365Auth, par.IsCardAction);
                }
                else
                {
                    throw;
                }
            }
            catch (Exception exc)
            {
                throw convertWebException(exc, _LoginConfig.IsO365Auth, par.IsCardAction);
            }
        }


        /// <summary>
        /// These exception types count as a lost connection by their type alone.
        /// </summary>
        private static bool IsDisconnectedExceptionReal(Exception ex)
        {
            return ex is WebException
                || ex is RequestTimeoutException
                || ex is InvalidLicenseException
                || ex is InvalidServerOrInstanceException;
        }

        /// <summary>
        /// Also looks through wrappers: a LoginException's inner exception is checked recursively,
        /// and a ConfigLoadedException has its inner checked too.
        /// LoginException(ConfigLoadedException(WebException)) returns true; a LoginException with
        /// no inner exception returns false.
        /// </summary>
        public static bool IsDisconnectedException(Exception ex)
        {
            if (IsDisconnectedExceptionReal(ex))
            {
                return true;
            }

            Exception exForCheck = ex;
            if (ex is LoginException)
            {
                exForCheck = ((LoginException)ex).InnerException;
                if (IsDisconnectedException(exForCheck))
                {
                    return true;
                }
            }
            if (exForCheck is ConfigLoadedException && exForCheck.InnerException != null)
            {
                if (IsDisconnectedException(exForCheck.InnerException))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Resets the license and SOAP callers held by MNPlatform.Inst.
        /// </summary>
        public void Destroy()
        {
            MNPlatform.Inst.HttpCaller.ResetLicenseCaller();
            MNPlatform.Inst.HttpCaller.ResetSoapCaller();
        }
    }
}
